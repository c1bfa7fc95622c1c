/*
 * Holds the integer IDs used with the Rewired input library for actions, categories, controller
 * layouts and players, so code can refer to them by name. Each Action constant carries an
 * ActionIdFieldInfo attribute with a category label and a display name, and each Player constant
 * carries a PlayerIdFieldInfo attribute. Because the values are const, the compiler copies them
 * into the code that uses them, so callers must be rebuilt after an ID changes.
 */
using System;
using Rewired.Dev;

namespace Storybook
{
	public static class InputConsts {

		/// <summary>
		/// Inside InputConsts, the simple name Action binds to this nested class and not to
		/// System.Action, even with using System in effect. The IDs are distinct but not declared
		/// in numeric order. The categoryName strings are labels and do not match the Category
		/// constants one to one.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
		public static class Action {
			/// <summary>
			/// These Editor-labelled actions use IDs 23, 24 and 44, which sit among other groups'
			/// values, so an ID's range does not show its category.
			/// </summary>
			[ActionIdFieldInfo(categoryName = "Editor", friendlyName = "Slow speed")]
			public const int SlowSpeed = 23;
			[ActionIdFieldInfo(categoryName = "Editor", friendlyName = "Normal speed")]
			public const int NormalSpeed = 24;
			[ActionIdFieldInfo(categoryName = "Editor", friendlyName = "ForceBrigadeDead")]
			public const int ForceBrigadeDead = 44;
			[ActionIdFieldInfo(categoryName = "Shared", friendlyName = "Pause")]
			public const int Pause = 34;
			[ActionIdFieldInfo(categoryName = "Shared", friendlyName = "Map")]
			public const int Map = 35;
			[ActionIdFieldInfo(categoryName = "Shared", friendlyName = "Device connected confirm")]
			public const int DeviceConnectedConfirm = 46;
			/// <summary>
			/// The gameplay actions, from Horizontal through BrigadeSkillModifier, take the
			/// contiguous IDs 0 to 22.
			/// </summary>
			[ActionIdFieldInfo(categoryName = "Brigade Movements", friendlyName = "Horizontal")]
			public const int Horizontal = 0;
			[ActionIdFieldInfo(categoryName = "Brigade Movements", friendlyName = "Vertical")]
			public const int Vertical = 1;
			[ActionIdFieldInfo(categoryName = "Brigade Movements", friendlyName = "Jump")]
			public const int Jump = 2;
			[ActionIdFieldInfo(categoryName = "Brigade Movements", friendlyName = "Interaction")]
			public const int Interaction = 3;
			[ActionIdFieldInfo(categoryName = "Interaction with portals", friendlyName = "Portal close")]
			public const int PortalClose = 4;
			[ActionIdFieldInfo(categoryName = "Interaction with portals", friendlyName = "Portal select page")]
			public const int PortalSelectPage = 5;
			[ActionIdFieldInfo(categoryName = "Brigade Attack", friendlyName = "Basic attack")]
			public const int BasicAttack = 6;
			[ActionIdFieldInfo(categoryName = "Formations", friendlyName = "Standard activation")]
			public const int StandardActivation = 7;
			[ActionIdFieldInfo(categoryName = "Formations", friendlyName = "Line activation")]
			public const int LineActivation = 8;
			[ActionIdFieldInfo(categoryName = "Formations", friendlyName = "Wheel activation")]
			public const int WheelActivation = 9;
			[ActionIdFieldInfo(categoryName = "Formations", friendlyName = "Column activation")]
			public const int ColumnActivation = 10;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Testudo button")]
			public const int TestudoButton = 11;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Comet button")]
			public const int CometButton = 12;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Spin activation")]
			public const int SpinActivation = 13;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Dash activation")]
			public const int DashActivation = 14;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "WallJump activation")]
			public const int WallJumpActivation = 15;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Teleport button")]
			public const int TeleportButton = 16;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Teleport horizontal")]
			public const int TeleportHorizontal = 17;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Teleport vertical")]
			public const int TeleportVertical = 18;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Berseker button")]
			public const int BersekerButton = 19;
			[ActionIdFieldInfo(categoryName = "Skills", friendlyName = "Merman song button")]
			public const int MermanSongButton = 20;
			[ActionIdFieldInfo(categoryName = "Modifiers", friendlyName = "Brigade formation modifier")]
			public const int BrigadeFormationModifier = 21;
			[ActionIdFieldInfo(categoryName = "Modifiers", friendlyName = "Brigade skill modifier")]
			public const int BrigadeSkillModifier = 22;
			/// <summary>
			/// Menu actions use 25 to 33, then 38 to 43 and 45; no constant here takes 36 or 37, so
			/// check any new ID against the whole list.
			/// </summary>
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu up")]
			public const int MenuUp = 25;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu down")]
			public const int MenuDown = 26;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu left")]
			public const int MenuLeft = 27;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu right")]
			public const int MenuRight = 28;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu page left")]
			public const int MenuPageLeft = 29;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu page right")]
			public const int MenuPageRight = 30;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu confirm")]
			public const int MenuConfirm = 31;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu back")]
			public const int MenuBack = 32;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu delete")]
			public const int MenuDelete = 33;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu left vertical")]
			public const int MenuLeftVertical = 38;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu left horizontal")]
			public const int MenuLeftHorizontal = 39;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu right vertical")]
			public const int MenuRightVertical = 40;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu right horizontal")]
			public const int MenuRightHorizontal = 41;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu next map")]
			public const int MenuNextMap = 42;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu prev map")]
			public const int MenuPrevMap = 43;
			[ActionIdFieldInfo(categoryName = "Menu", friendlyName = "Menu map legend")]
			public const int MenuMapLegend = 45;
		}

		/// <summary>
		/// Category IDs are declared out of numeric order: Default 0, Gameplay 1, Editor 2, Menu 3,
		/// Shared 4. The SuppressMessage attribute only silences the CA1724 code-analysis naming
		/// rule for the class name and has no run-time effect.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
		public static class Category {
			public const int Default = 0;
			public const int Editor = 2;
			public const int Shared = 4;
			public const int Gameplay = 1;
			public const int Menu = 3;
		}

		/// <summary>
		/// Layout IDs are scoped per controller type, so the value 0 names a different Default
		/// layout for each one.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
		public static class Layout {
			public static class CustomController {
				public const int Default = 0;
			}
			/// <summary>
			/// Joystick alone has a second layout, with ID 1, next to its Default 0.
			/// </summary>
			public static class Joystick {
				public const int Default = 0;
				public const int PS4_SIEJA = 1;
			}
			public static class Keyboard {
				public const int Default = 0;
			}
			public static class Mouse {
				public const int Default = 0;
			}
		}

		/// <summary>
		/// Inside Player the bare name System resolves to the constant below, so any reference to
		/// the System namespace inside this class needs global::System.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
		public static class Player {
			/// <summary>
			/// The System player's ID is distinct from Player0's 0; a new player constant must
			/// avoid both 0 and 9999999.
			/// </summary>
			[PlayerIdFieldInfo(friendlyName = "System")]
			public const int System = 9999999;
			[PlayerIdFieldInfo(friendlyName = "Player0")]
			public const int Player0 = 0;
		}
	}
}
