/*
 * Defines serializable input settings per game state: which input categories and actions are
 * enabled, plus action modifiers that swap in another enabled-action list while their action is
 * held. The asset returns the entry that matches a given game state.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace Storybook
{
	[System.Serializable]
	public class ActionModifier
	{
		[SerializeField] 
		public ObjectId Id;
		
		[SerializeField, ActionIdProperty(typeof(InputConsts.Action))]
		public int Action;

		[SerializeField, ActionIdProperty(typeof(InputConsts.Action))]
		public List<int> EnabledActionList;
	}

	[System.Serializable]
	public class GameStateModifier
	{
		[SerializeField] 
		public ObjectId Id;
		
		[SerializeField] 
		public GameState.EState GameState;
		
		[SerializeField, ActionIdProperty(typeof(InputConsts.Category))]
		public List<int> EnabledCategoryList;
		
		[SerializeField] 
		public bool ConsiderEnabledActionList;
		
		[SerializeField, ActionIdProperty(typeof(InputConsts.Action))]
		public List<int> EnabledActionList;

		[SerializeField, Header("Action modifiers")] 
		public List<ActionModifier> ActionModifierList;
	}

	[CreateAssetMenu(fileName = "InputConfig", menuName = "GameDB/Input/Config", order = 1)]
	public class InputConfig : ScriptableObject
	{
		[SerializeField, Header("GameState modifiers")] 
		private List<GameStateModifier> GameStateModifierList;

		public GameStateModifier GetGameStateModifier(GameState.EState gameState)
		{
			foreach (GameStateModifier it in GameStateModifierList)
			{
				// Matches when every flag of the entry's state is also set in the requested state,
				// so the first match in list order wins. A requested state combining ePause with
				// another flag matches an entry set to ePause alone, and an entry whose state is
				// zero matches any request.
				if ((gameState & it.GameState) == it.GameState)
				{
					return it;
				}
			}

			// Callers get null here and must handle a game state that has no entry.
			Debug.LogWarningFormat("InputConfig: can't find a game state modifier for the game state {0}.", gameState.ToString());
			return null;
		}
	}
}
