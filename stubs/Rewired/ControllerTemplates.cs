// Stand-in for Rewired's controller template interfaces (Rewired is absent): what src/Rewired/IFlightPedalsTemplate.cs builds on.
namespace Rewired
{
    /// <summary>A controller template (a layout of named elements that many devices share).</summary>
    public interface IControllerTemplate
    {
    }

    /// <summary>An axis element of a controller template.</summary>
    public interface IControllerTemplateAxis
    {
    }
}
