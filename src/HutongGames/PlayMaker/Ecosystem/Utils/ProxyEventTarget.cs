/*
 * Lists four targets for an event, running from Owner at 0 to FsmComponent at 3.
 */
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
   public enum ProxyEventTarget
   {
      Owner = 0,
      GameObject = 1,
      BroadCastAll = 2,
      FsmComponent = 3,
   }
}
