using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Category = Storybook.InputConsts.Category;
using EState = Storybook.GameState.EState;

namespace Storybook.Tests
{
    /// <summary>The input boot a first scene holds, and the input data Rewired's editor would hold.</summary>
    internal static partial class Host
    {
        /// <summary>
        /// Rewired's input data: the actions the tests press, each in its map category (Shared,
        /// Gameplay, Menu, as InputConsts' ids say).
        /// </summary>
        public static void SetInputData()
        {
            ReInput.mapping.SetMapCategory(Category.Gameplay, "Gameplay");
            ReInput.mapping.SetMapCategory(Category.Menu, "Menu");
            ReInput.mapping.SetMapCategory(Category.Shared, "Shared");
            foreach (int shared in new[] { InputConsts.Action.Pause, InputConsts.Action.Map })
            {
                ReInput.mapping.SetAction(shared, "A" + shared, Category.Shared);
            }
            foreach (int menu in new[] { InputConsts.Action.MenuConfirm, InputConsts.Action.MenuBack })
            {
                ReInput.mapping.SetAction(menu, "A" + menu, Category.Menu);
            }
            for (int gameplay = InputConsts.Action.Horizontal; gameplay <= InputConsts.Action.BrigadeSkillModifier; gameplay++)
            {
                ReInput.mapping.SetAction(gameplay, "A" + gameplay, Category.Gameplay);
            }
        }

        /// <summary>The InputConfig's entry for one game state.</summary>
        public static GameStateModifier StateInput(EState state, params int[] categories)
        {
            return new GameStateModifier
            {
                GameState = state,
                EnabledCategoryList = new List<int>(categories),
                EnabledActionList = new List<int>(),
                ActionModifierList = new List<ActionModifier>(),
            };
        }

        /// <summary>
        /// GameState, PlatformSystem, the GameDB with its InputConfig and InputDevice, and InputReader,
        /// started by one frame. Without modifiers given, the game plays on Gameplay and Shared maps
        /// and the menus on Menu and Shared.
        /// </summary>
        public static InputReader BuildInputBoot(InputDevice device = null, params GameStateModifier[] modifiers)
        {
            SetInputData();
            if (modifiers.Length == 0)
            {
                modifiers = new[]
                {
                    StateInput(EState.eGame, Category.Gameplay, Category.Shared),
                    StateInput(EState.ePauseMenu, Category.Menu, Category.Shared),
                };
            }
            InputConfig config = ScriptableObject.CreateInstance<InputConfig>();
            Set(config, "GameStateModifierList", new List<GameStateModifier>(modifiers));
            GameDB db = ScriptableObject.CreateInstance<GameDB>();
            Set(db, "m_inputConfig", config);
            Set(db, "m_inputDevice", device ?? ScriptableObject.CreateInstance<InputDevice>());

            GameState gameState = Build<GameState>();
            Build<PlatformSystem>();
            InputReader reader = Build<InputReader>();
            gameState.SetGameState();
            EngineLoop.RunFrame();
            return reader;
        }

        /// <summary>Destroys the GameDB asset and gives Rewired back its fresh start.</summary>
        public static void ResetInput()
        {
            foreach (GameDB db in Resources.FindObjectsOfTypeAll<GameDB>())
            {
                Object.DestroyImmediate(db);
            }
            ReInput.Reset();
        }

        /// <summary>The first player's input, as the device gives it.</summary>
        public static Rewired.Player Pad
        {
            get { return ReInput.players.GetPlayer(InputConsts.Player.Player0); }
        }
    }
}
