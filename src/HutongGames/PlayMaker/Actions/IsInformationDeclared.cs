/*
 * Checks whether any collider overlapping a box is on an object with an InformationDeclarer that
 * holds a given declaration, optionally filtered by tag and skipping one excluded object. The box
 * takes its size from the search area's BoxCollider2D. Awake turns the tag and declaration strings
 * into ObjectIds once. The first OnEnter caches the collider, its scaled size and a fixed result
 * buffer, and later checks reuse them. Each check writes the bool and sends exactly one of the two
 * events.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions {

	[ActionCategory ("DTales/Enemies")]
	[Tooltip ("Checks if a character inside a trigger area has declared an information." +
		"It stops searching if one is found.")]
	public class IsInformationDeclared : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Game object containing a trigger BoxCollider2D, into which search for InformationDeclarers.")]
		public FsmGameObject searchArea;

		[Tooltip("Optional tag used to filter InformationDeclarers to check.")]
		public FsmString tag;

		[UIHint(UIHint.Layer)]
		[Tooltip("LayerMask used to limit search.")]
		public FsmInt[] layerMask;

		public FsmBool invertMask;

		[Tooltip("The maximum number of allies that can be found inside the trigger area, including both those with and without an InformationDeclarer component.")]
		public FsmInt alliesMaxNumber;

		[Tooltip("Game object to exclude (e.g. self).")]
		public FsmOwnerDefault excluded;

		[RequiredField]
		[Tooltip("The declaration to look for.")]
		public FsmString declaration;

		[UIHint(UIHint.Variable)]
		[Tooltip("Bool variable in which to store whether the declaration has been found or not.")]
		public FsmBool storeDeclarationFound;

		[Tooltip("Event to send when the declaration has been found.")]
		public FsmEvent declarationFound;

		[Tooltip("Event to send when the declaration has not been found.")]
		public FsmEvent declarationNotFound;

		public bool everyFrame;
		
		private ObjectId tagObjectId;
		private ObjectId declarationObjectId;
		private BoxCollider2D coll;
		private Vector2 triggerSize;
		private Collider2D[] allies;

		public override void Awake()
		{
			// Convert FsmStrings to ObjectIds: this is a performance gain.
			tagObjectId = NamedVariable.IsNullOrNone(tag) ? null : new ObjectId(tag.Value, ObjectId.Usage.Animator);
			// Unlike the optional tag, the declaration has no None check, because the field is
			// marked RequiredField.
			declarationObjectId = new ObjectId(declaration.Value, ObjectId.Usage.Animator);
		}

		public override void Reset() {

			searchArea = null;
			tag = null;
			layerMask = new FsmInt[0];
			invertMask = false;
			alliesMaxNumber = 30;
			excluded = null;
			declaration = null;
			storeDeclarationFound = null;
			declarationFound = null;
			declarationNotFound = null;
		}

		public override void OnEnter()
		{
			// Do this first time.
			if (coll == null)
			{
				coll = searchArea.Value.GetComponent<BoxCollider2D>();
				// Only the transform's local scale is applied to the size: a collider sized (2,1)
				// with local scale (3,2) gives a box of (6,2).
				triggerSize = new Vector2(coll.size.x * coll.transform.localScale.x, coll.size.y * coll.transform.localScale.y);
				// The buffer is sized once, so later changes to alliesMaxNumber have no effect,
				// and colliders beyond this count are never examined.
				allies = new Collider2D[alliesMaxNumber.Value];
			}

			DoCheckInformationDeclared();

			if (!everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckInformationDeclared();
		}

		private void DoCheckInformationDeclared()
		{
			// The box is centred on the search area's transform position with zero rotation, and
			// the result count never exceeds the buffer length.
			int alliesFound = Physics2D.OverlapBoxNonAlloc(coll.transform.position, triggerSize, 0f, allies,
				ActionHelpers.LayerArrayToLayerMask(layerMask, invertMask.Value));

			for (int c = 0; c < alliesFound; c++)
			{
				// When excluded is None, every hit is considered.
				if(excluded.GameObject.IsNone || excluded.GameObject.Value != allies[c].gameObject) {
					InformationDeclarer informationDeclarer = allies[c].GetComponent<InformationDeclarer>();
					if(informationDeclarer) {
						// A null tagObjectId means no tag was set, so declarers with any tag pass.
						if(tagObjectId == null || tagObjectId == informationDeclarer.tag) {
							if(informationDeclarer.Declarations.Contains(declarationObjectId)) {
								storeDeclarationFound.Value = true;
								Fsm.Event(declarationFound);
								// Returning on the first match keeps the not-found branch below
								// from overwriting the result or sending a second event.
								return;
							}
						}
					}
				}
			}

			// This is reached when nothing matched, including when the box overlaps no colliders
			// at all.
			storeDeclarationFound.Value = false;
			Fsm.Event(declarationNotFound);
		}
		
		/// <summary>
		/// The action is flagged when it would do nothing observable: no bool is stored and neither
		/// event is set.
		/// </summary>
		public override string ErrorCheck() {
			return 	(NamedVariable.IsNullOrNone(storeDeclarationFound) && FsmEvent.IsNullOrEmpty(declarationFound) && FsmEvent.IsNullOrEmpty(declarationNotFound)) ?
				"Action both stores None value and sends no events!" :
				string.Empty;
		}
}
}
