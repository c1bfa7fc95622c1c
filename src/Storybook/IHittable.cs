/*
 * Exposes the AttackInfo of an attack the implementing object received.
 */
namespace Storybook
{

    public interface IHittable
    {
        AttackInfo  ReceivedAttackInfo      { get; }
    }
}
