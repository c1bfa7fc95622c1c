using Rewired;
using UnityEngine;
using Category = Storybook.InputConsts.Category;

namespace Storybook.Tests
{
    /// <summary>The menus' part of a scene: their animators with the clips' events, and menu input.</summary>
    internal static partial class Host
    {
        /// <summary>The input boot, with every menu action in the Menu map, the game in the pause menu.</summary>
        public static InputReader BuildMenuInputBoot()
        {
            InputReader reader = BuildInputBoot();
            for (int menu = InputConsts.Action.MenuUp; menu <= InputConsts.Action.MenuDelete; menu++)
            {
                ReInput.mapping.SetAction(menu, "A" + menu, Category.Menu);
            }
            for (int axis = InputConsts.Action.MenuLeftVertical; axis <= InputConsts.Action.MenuRightHorizontal; axis++)
            {
                ReInput.mapping.SetAction(axis, "A" + axis, Category.Menu);
            }
            GameState.Instance.SetPauseMenuState();
            EngineLoop.RunFrame();
            return reader;
        }

        /// <summary>Presses an action for one frame, then lets it go.</summary>
        public static void PressOnce(int action)
        {
            Pad.SetButton(action, true);
            EngineLoop.RunFrame();
            Pad.SetButton(action, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// A view's animator as the menus' clips are: Enter fires EnterAnimationFinished at its end,
        /// the Exit trigger plays Exit, which fires ExitAnimationFinished at its end (extra events
        /// as name/time pairs go on the Exit clip).
        /// </summary>
        public static Animator ViewAnimator(GameObject go, params object[] exitEvents)
        {
            Animator animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
            Clip(animator, "Enter", 0.04f, "EnterAnimationFinished", 0.04f);
            animator.AddState(0, "Idle", 1.0f, "", true);
            AnimationClip exit = Clip(animator, "Exit", 0.1f, "ExitAnimationFinished", 0.1f);
            animator.AddState(0, "Closed", 1.0f, "", true);
            for (int i = 0; i < exitEvents.Length; i += 2)
            {
                exit.AddEvent(new AnimationEvent { functionName = (string)exitEvents[i], time = (float)exitEvents[i + 1] });
            }
            animator.AddTransition(0, "Enter", "Idle");
            animator.AddTransition(0, null, "Exit", "Exit");
            animator.AddTransition(0, "Exit", "Closed");
            return animator;
        }

        /// <summary>A state playing a clip with one event.</summary>
        public static AnimationClip Clip(Animator animator, string state, float length, string function, float time)
        {
            AnimationClip clip = animator.AddState(0, state, length);
            clip.AddEvent(new AnimationEvent { functionName = function, time = time });
            return clip;
        }

        /// <summary>An in-game menu page cover: starts full; the fade triggers play clips firing its start and end events.</summary>
        public static InGameMenuPageCover Cover(string name)
        {
            return Build<InGameMenuPageCover>(c =>
            {
                Animator animator = c.gameObject.AddComponent<Animator>();
                animator.AddState(0, "Full", 1.0f, "", true);
                Clip(animator, "ToEmpty", 0.04f, "ToEmptyAnimationStart", 0.0f).AddEvent(new AnimationEvent { functionName = "ToEmptyAnimationEnded", time = 0.04f });
                animator.AddState(0, "Empty", 1.0f, "", true);
                Clip(animator, "ToFull", 0.04f, "ToFullAnimationStart", 0.0f).AddEvent(new AnimationEvent { functionName = "ToFullAnimationEnded", time = 0.04f });
                animator.AddTransition(0, null, "ToEmpty", "FadeToEmpty");
                animator.AddTransition(0, null, "ToFull", "FadeToFull");
                animator.AddTransition(0, "ToEmpty", "Empty");
                animator.AddTransition(0, "ToFull", "Full");
                Set(c, "m_animator", animator);
            }, name);
        }
    }
}
