/*
 * Three FSM targets, like ProxyEventTarget without BroadCastAll, so FsmComponent is 2 here but 3
 * in ProxyEventTarget.
 */
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
   public enum ProxyFsmTarget
   {
      Owner = 0,
      GameObject = 1,
      FsmComponent = 2,
   }
}
