/*
 * A controller template that exposes three axes, leftPedal, rightPedal and slide, on top of the
 * base controller template.
 */
namespace Rewired
{
   public interface IFlightPedalsTemplate : IControllerTemplate
   {
      IControllerTemplateAxis leftPedal { get; }
      IControllerTemplateAxis rightPedal { get; }
      IControllerTemplateAxis slide { get; }
   }
}
