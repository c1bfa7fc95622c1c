using UnityEngine;

namespace Storybook
{
    //!< used to have all properties that need to exist in special
    public interface ISpecial
    {
        /*!
         * pass the brigade that is called from brigady
         * \param brigade Brigade param that is called from brigade
         */
        void SetBrigade(Brigade brigade);

        /*!
         * pass the specialmanager that have called SetBrigade
         * \param specialManager param that is( that ) called from brigade
         */
        void SetSpecialManager(SpecialManager specialManager);

        /*! Get the SpecialID */
        ObjectId GetId();

        /*! Get the associated chara ID */
        ObjectId GetAssociatedCharaId();

        /*! return if the special will start with unlock or not */
        bool StartUnlocked();

        /*! return if the special is unlocked or not */
        bool IsUnlocked();

        /*! return if the special require an special area or not */
        bool RequireSpecialArea();

        /*! return the amount of resources that are necessary to the special to be used */
        float ResourcesQuantityNeeded();

        /*! Try to use the special, deducting from the resource if it have a resource associated */
        bool TryUse();

        /*! Verify if it can be used without consuming resources */
        bool VerifyUse();

        /*! Get Special type */
        SpecialType GetSpecialType();
    }
}
