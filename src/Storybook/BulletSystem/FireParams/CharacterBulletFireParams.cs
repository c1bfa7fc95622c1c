/*
 * Parameters for a bullet tied to a character. Assigning CharacterToFollow also sets
 * originTransform to that character's transform, so the bullet's origin is the character.
 */
namespace Storybook.BulletSystem.FireParams
{
    /// <summary>
    /// Parameters for the character bullet fire.
    /// </summary>
    public class CharacterBulletFireParams : CharacterCannonFireParams
    {
        private Character m_characterToFollow;
        public Character CharacterToFollow
        {
            get { return m_characterToFollow; }
            set
            {
                m_characterToFollow = value;
                originTransform = m_characterToFollow.transform;
            }
        }
    }
}
