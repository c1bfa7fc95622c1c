/*
 * Four animation modes for a lightning bolt, with None at 0 as the default value.
 */
namespace DigitalRuby.LightningBolt
{
   public enum LightningBoltAnimationMode
   {
      None = 0,
      Random = 1,
      Loop = 2,
      PingPong = 3,
   }
}
