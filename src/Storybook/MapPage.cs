/*
 * Drives the map screen: it owns a list of per-world maps, shows one at a time, and turns its view
 * animation events into map setup. The enter fade rebuilds the map for the current level and the
 * exit fade hides everything. Next/previous input fires the "Transition" trigger, which leads to
 * OnTransitionAnimationUpdateInfos showing the world stored in m_nextMapId. Show picks the map,
 * focuses a room, and sets the navigator's position and zoom. It then refreshes the hint and the
 * top-bar counters.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Map Page UI Controller
/// </summary>
#region Storybook
namespace Storybook
{
public class MapPage : ViewController
{
	#region Members
	[SerializeField]
	private ObjectId			m_noNextMapAudioEvent;

	[SerializeField]
	private	GameObject			m_commonMapBackground				= null;

	[SerializeField]
	private MapLegendUI			m_legenda							= null;

	[SerializeField]
	private	List<MapWorldUI>	m_maps								= new List<MapWorldUI>();

	[SerializeField]
	private TextMeshLocalizer 	m_worldHint							= null;

	[SerializeField]
	private Image				m_hintIcon							= null;

	/// <summary>
	/// Indexed in parallel with m_maps, so entry i holds the hint icon for map i.
	/// </summary>
	[SerializeField]
	private List<Sprite>		m_hintIconByMap						= new List<Sprite>();

	[SerializeField]
	private MapNavigatorUI		m_navigator							= null;

 	[SerializeField]
	private Canvas				m_rootCanvas						= null;

	[SerializeField]
	private TextMeshProUGUI		m_npcCountText						= null;

	[SerializeField]
	private TextMeshProUGUI		m_chestCountText					= null;

	[SerializeField]
	private TextMeshLocalizer	m_worldTitleText					= null;

	[SerializeField]
	private TriggerTransitionRule	m_pauseToGameRule					= null;

	/// <summary>
	/// Reused buffers with room for 30 characters, used to build the counter text.
	/// </summary>
	BufferedString				m_npcCountBuffText					= new BufferedString(30);
	BufferedString				m_chestCountBuffText				= new BufferedString(30);

	ObjectId					m_currentLevelId;
	/// <summary>
	/// Index into m_maps of the map shown last. It stays -1 until Show finds a match, which makes
	/// ShowNextMap start its scan at index 0.
	/// </summary>
	int							m_currentWorldIndex					= -1;
	/// <summary>
	/// Set by ShowNextMap or ShowPreviousMap before the transition trigger, and read by
	/// OnTransitionAnimationUpdateInfos when the animation swaps the content.
	/// </summary>
	ObjectId					m_nextMapId;
	/// <summary>
	/// Blocks map switching and legend input in Update between the transition begin and end events;
	/// EnterAnimationFinished also clears it.
	/// </summary>
	bool						m_onTransition						= false;

	#endregion

	#region View Controller Methods
	public override void StartExitAnimation() {
		base.StartExitAnimation();

		// Navigation is switched off before the exit animation so the page cannot be panned while
		// fading out; EnterAnimationFinished switches it back on.
		DisableInputOnMaps();

		if (m_legenda!= null) {
			m_legenda.ExitView();
		}
	}

	//Called at end of Exit Animation by animation events
	public override void ExitAnimationFinished() {
		base.ExitAnimationFinished();

		if (m_legenda != null) {
			m_legenda.gameObject.SetActive(false);
		}

		if (m_rootCanvas != null) {
			m_rootCanvas.gameObject.SetActive(false);
		}
	}

	public override void EnterAnimationFinished() {
		base.EnterAnimationFinished();

		EnableInputOnMaps();
		m_onTransition = false;
	}

	//Called by animation event
	public void OnAnimationSwitchGameStateCallback() {
		if (m_pauseToGameRule!= null) {
			m_pauseToGameRule.Trigger();
		}
	}

	//Called by animation event
	public void OnEnterAnimationFadeFull() {

		// At full fade the current level's map is rebuilt behind the fade. Without a
		// RoomCoordinator the background is shown but no map.
		m_commonMapBackground.SetActive(true);

		RoomCoordinator roomCoordinator = RoomCoordinator.Instance;
		if (roomCoordinator != null) {
			m_currentLevelId = roomCoordinator.LevelId;
			HideAll();
			Show(m_currentLevelId);
		}
	}

	public void OnExitAnimationFadeFull() {
		m_commonMapBackground.SetActive(false);
		HideAll();
	}

	void OnEnable() {
		base.OnEnable();

		// On enable only the top bar is filled; the map itself stays hidden until
		// OnEnterAnimationFadeFull shows it.
		DisableInputOnMaps();
		HideAll();

		RoomCoordinator roomCoordinator = RoomCoordinator.Instance;

		if (roomCoordinator != null) {
			m_currentLevelId = roomCoordinator.LevelId;
			ShowTopBarInfos(m_currentLevelId);
		}
	}

	public void OnTransitionAnimationBegin() {
		m_onTransition = true;
	}

	public void OnTransitionAnimationUpdateInfos() {
		HideAll();
		Show(m_nextMapId);
	}

	public void OnTransitionAnimationEnd() {
		m_onTransition = false;
	}
	#endregion

	#region MonoBehaviour methods
	void Update() {
		if (IsIdle && !m_onTransition) {

			// Next wins over previous when both are pressed in the same frame; the legend toggle
			// is checked on its own.
			if ( InputReader.Instance.GetButtonDown(InputConsts.Action.MenuNextMap) ) {
				ShowNextMap();
			} else if ( InputReader.Instance.GetButtonDown(InputConsts.Action.MenuPrevMap) ) {
				ShowPreviousMap();
			}

			if ( InputReader.Instance.GetButtonDown(InputConsts.Action.MenuMapLegend) ) {
				ShowHideLegend();
			}
		}
	}

	private void ShowHideLegend() {
		if (m_legenda != null) {
			// The legend is closed when idle and opened when closed. In any other state, such as
			// mid-animation, the press is ignored.
			if(m_legenda.IsIdle) {
				m_legenda.ExitView();
			} else if (m_legenda.IsClosed) {
				m_legenda.gameObject.SetActive(true);
			}
		}
	}
	#endregion

	#region Private Methods
	private void HideAll() {
		for (int i = 0; i < m_maps.Count; i++) {
			m_maps[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Uses the first map whose WorldId equals id; if none matches, the counters and the title are
	/// left unchanged.
	/// </summary>
	private void ShowTopBarInfos(ObjectId id) {
		for (var i = 0; i < m_maps.Count; i++) {
			if ( m_maps[i].WorldId == id ) {
				ShowTopBarInfos(m_maps[i]);
				break;
			}
		}
	}

	private void ShowTopBarInfos(MapWorldUI map) {
		if (map.ShowChestsCounts) {
			m_chestCountText.gameObject.SetActive(true);
			m_chestCountBuffText.ClearBuffer();
			// Builds "opened/total" in the reused buffer, so 3 opened of 12 chests gives "3/12".
			// Only the first Length characters are passed to the text.
			m_chestCountBuffText.AppendInt(MapInfoCollector.Instance.GetOpenedChestCount(map.WorldId));
			m_chestCountBuffText.AppendChar('/');
			m_chestCountBuffText.AppendInt(MapInfoCollector.Instance.GetTotalChestCount(map.WorldId));
			m_chestCountText.SetCharArray(m_chestCountBuffText.StringBuffer,0,m_chestCountBuffText.Length);
		} else {
			m_chestCountText.gameObject.SetActive(false);
		}
		if (map.ShowNPCsCounts) {
			m_npcCountText.gameObject.SetActive(true);
			m_npcCountBuffText.ClearBuffer();
			m_npcCountBuffText.AppendInt(MapInfoCollector.Instance.GetFoundNPCCount(map.WorldId));
			m_npcCountBuffText.AppendChar('/');
			m_npcCountBuffText.AppendInt(MapInfoCollector.Instance.GetTotalNPCCount(map.WorldId));
			m_npcCountText.SetCharArray(m_npcCountBuffText.StringBuffer,0,m_npcCountBuffText.Length);
		} else {
			m_npcCountText.gameObject.SetActive(false);
		}

		m_worldTitleText.TextId = map.WorldTitleText;
	}

	private void Show( ObjectId id ) {

		// Only the first map with a matching WorldId is shown. If none matches, the index and the
		// navigator are left untouched.
		for (int i = 0; i < m_maps.Count; i++) {
			if (m_maps[i].WorldId == id) {
				m_currentWorldIndex = i;
				m_currentLevelId = id;
				m_maps[i].gameObject.SetActive(true);
				MapElementUI currentRoom = m_maps[i].GetElementFromId(MapInfoCollector.Instance.CurrentRoom);

				// The player's current room wins over the map's default target. If neither exists,
				// the navigator keeps its old position and the previous focus stays set.
				if (currentRoom != null) {
					m_maps[i].SetFocusedRoom(currentRoom);
					m_navigator.MoveToTarget(currentRoom.gameObject);
				} else if ( m_maps[m_currentWorldIndex].DefaultTarget != null ) {
					m_navigator.MoveToTarget( m_maps[m_currentWorldIndex].DefaultTarget.gameObject );
					m_maps[m_currentWorldIndex].SetFocusedRoom(null);
				}

				// Called after MoveToTarget so the zoom change rescales the position just set,
				// which keeps the chosen room centred at the map's start zoom.
				m_navigator.SetZoom(m_maps[i].StartZoom);

				ObjectId activeHintId = HintSystem.Instance.GetActiveHint(m_maps[i].WorldId);
				// The hint text and icon are replaced only when both an active hint and its
				// database entry are found; otherwise the previous ones remain.
				if (activeHintId != null) {
					HintUI_DB hintDB = MenuDB.Instance.FindHintById(activeHintId);
					if (hintDB != null) {
						m_worldHint.TextId = hintDB.HintText;
						m_hintIcon.sprite = m_hintIconByMap[i];
					}
				}

				ShowTopBarInfos(m_maps[i]);

				break;
			}
		}
	}

	private void ShowNextMap() {
		// Scans forward from the next index and stops at the first visited world. With index 1,
		// four maps, world 2 unvisited and world 3 visited, world 3 is picked. If no later world
		// is visited, control falls through to the no-next-map sound event.
		for (int i = 1; (m_currentWorldIndex + i) < m_maps.Count; i++) {
			if ( MapInfoCollector.Instance.HasVisitedWorld(m_maps[ m_currentWorldIndex + i ].WorldId) ) {
				ObjectId nextId = m_maps[ m_currentWorldIndex + i ].WorldId;
				m_nextMapId = nextId;
				StartTransitionAnimation();
				return;
			}
		}

		if ( MySoundComponent != null && (int)m_noNextMapAudioEvent != 0) {
			MySoundComponent.PlayEvent(m_noNextMapAudioEvent);
		}
	}

	private void StartTransitionAnimation() {
		MyAnimator.SetTrigger("Transition");
	}

	private void ShowPreviousMap() {
		// Mirrors ShowNextMap but scans backward. While the index is still -1 the loop does not
		// run and only the sound path is reached.
		for (int i = 1; (m_currentWorldIndex - i) >= 0; i++) {
			if ( MapInfoCollector.Instance.HasVisitedWorld(m_maps[ m_currentWorldIndex - i ].WorldId) ) {
				ObjectId nextId = m_maps[ m_currentWorldIndex - i ].WorldId;
				m_nextMapId = nextId;
				StartTransitionAnimation();
				return;
			}
		}

		if ( MySoundComponent != null && (int)m_noNextMapAudioEvent != 0) {
			MySoundComponent.PlayEvent(m_noNextMapAudioEvent);
		}
	}

	private void EnableInputOnMaps() {
		m_navigator.SetNavigationActive(true);
	}

	private void DisableInputOnMaps() {
		m_navigator.SetNavigationActive(false);
	}
	#endregion
}
}
#endregion
