/*
 * A filter of variable types numbered 0 to 13, with Any as the zero default and one member for
 * each specific type after it.
 */
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
   public enum VariableSelectionChoice
   {
      Any = 0,
      Float = 1,
      Int = 2,
      Bool = 3,
      GameObject = 4,
      String = 5,
      Vector2 = 6,
      Vector3 = 7,
      Color = 8,
      Rect = 9,
      Material = 10,
      Texture = 11,
      Quaternion = 12,
      Object = 13,
   }
}
