/*
 * Four variable sources, where GlobalVariable takes 2 and so FsmComponent is 3, the same number it
 * has in ProxyEventTarget.
 */
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
   public enum ProxyFsmVariableTarget
   {
      Owner = 0,
      GameObject = 1,
      GlobalVariable = 2,
      FsmComponent = 3,
   }
}
