// Get the game object nearest to a position, among those present into an Array List.

using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("PrileRel/ArrayList")]
    [Tooltip("Get the game object nearest to a position, among those present into an Array List.")]
	public class GetNearestGameObjectInArrayList : ArrayListActions
	{
        [RequiredField]
        [Tooltip("The gameObject with the PlayMaker ArrayList Proxy component")]
        [CheckForComponent(typeof(PlayMakerArrayListProxy))]
        public FsmOwnerDefault arrayListOwner;

		[Tooltip("Author defined Reference of the PlayMaker ArrayList Proxy component ( necessary if several component coexists on the same GameObject")]
		public FsmString reference;
		[Tooltip("The game object from which to measure the distance. Or use a world Source Position below.")]
		public FsmGameObject sourceObject;
		[Tooltip("A world position if no Source Object. Otherwise used as a local offset from the Source Object.")]
		public FsmVector2 sourcePosition;

		[Tooltip("Variable to store the nearest game object.")]
		public FsmGameObject storeNearestObject;
		[Tooltip("Variable to store the distance from the nearest game object.")]
		public FsmFloat storeDistance;
		[Tooltip("Variable to store the index in the ArrayList of the found nearest object.")]
		public FsmInt storeNearestObjectIndex;

        /// <summary>
        /// When this variable is None, no vertical filtering happens.
        /// </summary>
        [Tooltip("Is specified, this threshold allows to exclude objects vertically too far from sourceObject")]
        [UIHint(UIHint.Variable)]
        public FsmFloat verticalDistanceThreshold;

        public override void Reset()
        {
            arrayListOwner = null;
            reference = null;
            sourceObject = null;
            sourcePosition = null;
            verticalDistanceThreshold = null;
        }

        // Code that runs on entering the state.
        public override void OnEnter()
        {
            if (!SetUpArrayListProxyPointer(Fsm.GetOwnerDefaultTarget(arrayListOwner), reference.Value))
            {
                Finish();
                return;
            }

            // sourcePosition is a world position on its own, or an offset once a source object is
            // added below.
            Vector2 sourcePos = sourcePosition.Value;

            // Only x and y of the source object's position are used; the cast to Vector2 drops z.
            if (!sourceObject.IsNone && sourceObject.Value != null)
            {
                sourcePos += (Vector2)sourceObject.Value.transform.position;
            }

            GameObject closestOne = null;
            // Starts at float.MaxValue so the first valid object always becomes the nearest. If
            // nothing qualifies, this value is what storeDistance receives.
            float sourceDistance = float.MaxValue;
            int index = -1;

            for (int i = 0; i < proxy.arrayList.Count; ++i)
            {
                // Null entries are logged and skipped rather than ending the search.
                GameObject currentObject = (GameObject)proxy.arrayList[i];
                if (currentObject == null)
                {
                    Debug.LogError("Failed to cast element of ArrayList to GameObject!");
                    continue;
                }

                bool validTarget = true;
                // An object is rejected when its vertical gap is at least the threshold. For
                // example, source y 2, object y 5 and threshold 3 give a gap of 3, so the object
                // is excluded; at y 4.9 it would be kept.
                if (!verticalDistanceThreshold.IsNone)
                {
                    float verticalDistance = Mathf.Abs(sourcePos.y - currentObject.transform.position.y);
                    validTarget = !(verticalDistance >= verticalDistanceThreshold.Value);
                }
               
                if (validTarget)
                {
                    // The distance is measured in the XY plane because the object's position is
                    // converted to Vector2.
                    float distance = Vector2.Distance(sourcePos, currentObject.transform.position);

                    if (distance < sourceDistance)
                    {
                        sourceDistance = distance;
                        closestOne = currentObject;
                        index = i;
                    }
                }                
            }

            // With no match, the stored results are null, float.MaxValue and index -1.
            if(closestOne == null)
            {                
                Debug.LogError("Failed to found a game object compatible with verticalThreshold value");
            }

            // The search runs only once per state entry and then the action finishes.
            storeNearestObject.Value = closestOne;
            storeDistance.Value = sourceDistance;
            storeNearestObjectIndex.Value = index;

            Finish();
        }
    }
}
