/*
 * Contract for a per-platform system layer that reports the user id, background state,
 * enter-button behaviour, safe-area ratio, system language and operation mode. Operation-mode
 * changes go through the publisher passed to SetOperationModeChangeEvent. Init, Update and Destroy
 * bracket its lifetime.
 */
using SolvoRo;
using UnityEngine;


namespace Storybook
{

	public interface IPlatformSystemModule
    {
        int                 UserId                  { get; }

        bool                IsInBackgroundExecution { get; }
		
        EnterButtonBehaviour EnterButtonBehaviour   { get; }

		float               DisplaySafeAreaRatio    { get; }

        SystemLanguage      GetSystemLanguage       { get; }
        PlatformSystem.OperationMode GetOperationMode{ get; }

        void                SetOperationModeChangeEvent(EventPublisher<PlatformSystem.OperationMode> eventPublisher);

        void                Init();

        void                Update();

        void                Destroy();
	}
}
