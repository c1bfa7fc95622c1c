/*
 * Seven attack kinds, with NORMAL at 0 followed by UPPERCUT, CRITICAL and four ENEMY_ variants.
 */
namespace Storybook
{
   public enum AttackType
   {
      NORMAL,
      UPPERCUT,
      CRITICAL,
      ENEMY_BOMB,
      ENEMY_BULLET,
      ENEMY_BOMB_BELT,
      ENEMY_BULLET_BELT,
   }
}
