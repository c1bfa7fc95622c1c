/*
 * Checks custom PlayMaker actions, mostly by placing each one in a small FSM built by Host.Fsm,
 * stepping frames and asserting on the state the FSM lands in and the named variables the action
 * writes. The state names passed to Host.Fsm double as the event names that lead to them, and
 * "Act" is the state still active while an action is waiting. The actions name their variables,
 * and the tests declare those variables on the FSM before the first frame runs. Other tests cover
 * enemy and declaration searches, level-load waiting, game-state switching and FlowManager
 * transitions.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using EState = Storybook.GameState.EState;

namespace Storybook.Tests
{
    /// <summary>
    /// A fresh instance is created for every test, so the world reset in the constructor and
    /// Dispose brackets each test.
    /// </summary>
    public class PlayMakerActionsTests : IDisposable
    {
        public PlayMakerActionsTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// Returns the shared PlayMaker event with this name, so the events that actions send match
        /// the transitions Host.Fsm wires by name.
        /// </summary>
        private static FsmEvent E(string name)
        {
            return FsmEvent.GetFsmEvent(name);
        }

        [Fact]
        public void ArraySetFloatWritesAnElementThatArrayFloatGetClosestFinds()
        {
            // ArraySetFloat writes 7 at index 1 of {2,0,9}, giving {2,7,9}. In FINISHED, the
            // closest value above 6 is then 7 at index 1 rather than 9, which proves the write
            // happened before the search.
            PlayMakerFSM fsm = Host.Fsm(new ArraySetFloat { array = new FsmArray("speeds"), index = 1, value = 7.0f, indexOutOfRange = E("OUT") }, "FINISHED", "OUT");
            // The actions only hold the name speeds, so declaring the array after building them
            // works as long as this is done before the first frame.
            FsmArray speeds = fsm.FsmVariables.AddVariable(new FsmArray("speeds") { ElementType = VariableType.Float });
            speeds.Values = new object[] { 2.0f, 0.0f, 9.0f };
            fsm.Fsm.GetState("FINISHED").AddActions(new ArrayFloatGetClosest
            {
                array = new FsmArray("speeds"), inputValue = 6.0f, greaterValue = true,
                storeValue = new FsmFloat("found"), indexValue = new FsmInt("at"), noFoundEvent = E("NONE"),
            });
            fsm.FsmVariables.AddVariable(new FsmFloat("found"));
            fsm.FsmVariables.AddVariable(new FsmInt("at"));

            EngineLoop.RunFrame();
            Assert.Equal("FINISHED", fsm.ActiveStateName);
            Assert.Equal(7.0f, fsm.FsmVariables.GetFsmFloat("found").Value);
            Assert.Equal(1, fsm.FsmVariables.GetFsmInt("at").Value);
        }

        [Fact]
        public void ArrayActionsSendTheirEventsForAnIndexOutOfRangeAndNoValueOnTheAskedSide()
        {
            // Index 3 is past the end of a three-element array, so OUT is sent and the values stay
            // {1,2,3}.
            PlayMakerFSM set = Host.Fsm(new ArraySetFloat { array = new FsmArray("a"), index = 3, value = 7.0f, indexOutOfRange = E("OUT") }, "OUT");
            set.FsmVariables.AddVariable(new FsmArray("a") { ElementType = VariableType.Float }).Values = new object[] { 1.0f, 2.0f, 3.0f };
            // greaterValue is left unset, so this searches below 0.5; {1,2} has nothing there, so
            // NONE is sent and v keeps its -1 sentinel.
            PlayMakerFSM lower = Host.Fsm(new ArrayFloatGetClosest { array = new FsmArray("a"), inputValue = 0.5f, storeValue = new FsmFloat("v"), noFoundEvent = E("NONE") }, "NONE");
            lower.FsmVariables.AddVariable(new FsmArray("a") { ElementType = VariableType.Float }).Values = new object[] { 1.0f, 2.0f };
            lower.FsmVariables.AddVariable(new FsmFloat("v") { Value = -1.0f });

            EngineLoop.RunFrame();
            Assert.Equal("OUT", set.ActiveStateName);
            Assert.Equal(new[] { 1.0f, 2.0f, 3.0f }, set.FsmVariables.GetFsmArray("a").floatValues);
            Assert.Equal("NONE", lower.ActiveStateName);
            Assert.Equal(-1.0f, lower.FsmVariables.GetFsmFloat("v").Value);
        }

        [Fact]
        public void FloatCompareAndSetGameObjectStoresTheObjectOfTheBranchAndEqualityWinsWithinTolerance()
        {
            GameObject low = new GameObject("Low");
            GameObject same = new GameObject("Same");
            // With tolerance 0.1: 1 against 2 differs by 1, so LESS is sent and low is stored. 1
            // against 1.05 differs by only 0.05, so EQUAL wins and same is stored.
            Func<float, PlayMakerFSM> compare = f2 =>
            {
                PlayMakerFSM f = Host.Fsm(new FloatCompareAndSetGameObject
                {
                    float1 = 1.0f, float2 = f2, tolerance = 0.1f, storeGameObject = new FsmGameObject("chosen"),
                    equalValue = same, lessThanValue = low, greaterThanValue = new GameObject("High"),
                    equalEvent = E("EQUAL"), lessThanEvent = E("LESS"), greaterThanEvent = E("GREATER"),
                }, "EQUAL", "LESS", "GREATER");
                f.FsmVariables.AddVariable(new FsmGameObject("chosen"));
                return f;
            };
            PlayMakerFSM less = compare(2.0f);
            PlayMakerFSM equal = compare(1.05f);

            EngineLoop.RunFrame();
            Assert.Equal("LESS", less.ActiveStateName);
            Assert.Same(low, less.FsmVariables.GetFsmGameObject("chosen").Value);
            Assert.Equal("EQUAL", equal.ActiveStateName);
            Assert.Same(same, equal.FsmVariables.GetFsmGameObject("chosen").Value);
        }

        [Fact]
        public void FloatMoveTowardsMovesByItsDeltaPerSecondEachFrameAndStopsAtTheTarget()
        {
            // The action moves toward 1 at 10 per second. The first frame moves 0.4, which means
            // 0.04 s passes per frame here. Four more frames could move up to 1.6 further, but the
            // value stops exactly at 1.
            PlayMakerFSM fsm = Host.Fsm(new FloatMoveTowards { currentValue = new FsmFloat("x"), targetValue = 1.0f, maxDelta = 10.0f, everyFrame = true, perSecond = true });
            FsmFloat x = fsm.FsmVariables.AddVariable(new FsmFloat("x"));

            EngineLoop.RunFrame();
            Assert.Equal(0.4f, x.Value, 4);
            EngineLoop.RunFrames(4);
            Assert.Equal(1.0f, x.Value);
        }

        [Fact]
        public void FloatWithinIntervalSendsInsideForTheBoundsAndLowerOrGreaterOutside()
        {
            // Bounds are inclusive, so 10 is INSIDE. -0.5 is LOWER. 10.01, just over max, is
            // GREATER.
            Func<float, PlayMakerFSM> check = v => Host.Fsm(new FloatWithinInterval
            {
                value = v, min = 0.0f, max = 10.0f,
                insideInterval = E("INSIDE"), outsideIntervalLower = E("LOWER"), outsideIntervalGreater = E("GREATER"),
            }, "INSIDE", "LOWER", "GREATER");
            PlayMakerFSM atMax = check(10.0f);
            PlayMakerFSM below = check(-0.5f);
            PlayMakerFSM above = check(10.01f);

            EngineLoop.RunFrame();
            Assert.Equal("INSIDE", atMax.ActiveStateName);
            Assert.Equal("LOWER", below.ActiveStateName);
            Assert.Equal("GREATER", above.ActiveStateName);
        }

        [Fact]
        public void SignAndSignOfXPositionsDifferenceStoreTheSigns()
        {
            // The sign of -3 is -1. For the positions, only x counts: first 7 minus second 3 is
            // positive, so side becomes 1 and replaces its -1 start value.
            PlayMakerFSM fsm = Host.Fsm(new Sign { value = -3.0f, storeSign = new FsmFloat("sign") }, "FINISHED");
            fsm.Fsm.GetState("FINISHED").AddActions(new SignOfXPositionsDifference
            {
                firstTransform = Host.At("First", 7.0f), secondTransform = Host.At("Second", 3.0f, 20.0f), storeSign = new FsmFloat("side"),
            });
            fsm.FsmVariables.AddVariable(new FsmFloat("sign"));
            fsm.FsmVariables.AddVariable(new FsmFloat("side") { Value = -1.0f });

            EngineLoop.RunFrame();
            Assert.Equal(-1.0f, fsm.FsmVariables.GetFsmFloat("sign").Value);
            Assert.Equal(1.0f, fsm.FsmVariables.GetFsmFloat("side").Value);
        }

        [Fact]
        public void TimeConditionStoresTheTimeLeftAndFiresWhenItDropsBelowTheThreshold()
        {
            // TimeCondition is given a GameState and a GameTimeManager before it runs.
            Host.Build<GameState>();
            Host.Build<GameTimeManager>();
            PlayMakerFSM fsm = Host.Fsm(new TimeCondition
            {
                startTime = new FsmFloat("start"), compareDeltaTime = 0.05f, storeDeltaTime = new FsmFloat("left"), conditionReached = E("REACHED"),
            }, "REACHED");
            fsm.FsmVariables.AddVariable(new FsmFloat("start") { Value = 0.1f });
            FsmFloat left = fsm.FsmVariables.AddVariable(new FsmFloat("left"));

            // After one frame 0.08 remains, still above the 0.05 threshold, so the FSM stays in
            // Act. The first stored value below 0.05 is 0.04, and REACHED fires then.
            EngineLoop.RunFrame();
            Assert.Equal("Act", fsm.ActiveStateName);
            Assert.Equal(0.08f, left.Value, 4);
            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "REACHED", 5));
            Assert.Equal(0.04f, left.Value, 4);
        }

        [Fact]
        public void BitmaskActionsCompareAndFilterTheMasksHeldInFloats()
        {
            // The masks are held in floats. 5 (101b) and 4 (100b) share bit 4, so COMMON is sent.
            // Filtering 5 by 4 leaves bit 1 outside the filter, so LEAKS. 5.9 becomes either 5 or
            // 6, neither of which has bits outside 7 (111b), so FILTERED. 2 (010b) and 5 (101b)
            // share no bit, so APART.
            PlayMakerFSM fsm = Host.Fsm(new BitmaskCompareActionScript { FirstBitmaskFSM = 5.0f, SecondBitmaskFSM = 4.0f, OnCommonFlags = E("COMMON"), OnNoCommonFlags = E("APART") }, "COMMON", "APART");
            fsm.Fsm.GetState("COMMON")
                .AddActions(new BitmaskFilterActionScript { bitmaskToFilter = 5.0f, filterBitmask = 4.0f, OnFilterSucceed = E("FILTERED"), OnFilterFail = E("LEAKS") })
                .AddTransition("FILTERED", "FILTERED").AddTransition("LEAKS", "LEAKS");
            fsm.Fsm.AddState("LEAKS").AddActions(new BitmaskFilterActionScript { bitmaskToFilter = 5.9f, filterBitmask = 7.0f, OnFilterSucceed = E("FILTERED"), OnFilterFail = E("LEAKS") })
                .AddTransition("FILTERED", "FILTERED");
            fsm.Fsm.AddState("FILTERED");
            PlayMakerFSM apart = Host.Fsm(new BitmaskCompareActionScript { FirstBitmaskFSM = 2.0f, SecondBitmaskFSM = 5.0f, OnCommonFlags = E("COMMON"), OnNoCommonFlags = E("APART") }, "COMMON", "APART");

            EngineLoop.RunFrame();
            Assert.Equal("FILTERED", fsm.ActiveStateName);
            Assert.Equal("APART", apart.ActiveStateName);
        }

        [Fact]
        public void CountActiveChildrenCountsOnlyActiveDirectChildren()
        {
            // Parent has A, an inactive B, and C. Grandchild sits under A and is not a direct
            // child, so the count is 2.
            GameObject parent = new GameObject("Parent");
            GameObject first = Host.At("A", 0.0f, 0.0f, parent.transform);
            Host.At("B", 0.0f, 0.0f, parent.transform).SetActive(false);
            Host.At("C", 0.0f, 0.0f, parent.transform);
            Host.At("Grandchild", 0.0f, 0.0f, first.transform);
            PlayMakerFSM fsm = Host.Fsm(new CountActiveChildren { gameObject = Host.Target(parent), storeResult = new FsmInt("count") });
            FsmInt count = fsm.FsmVariables.AddVariable(new FsmInt("count"));

            EngineLoop.RunFrame();
            Assert.Equal(2, count.Value);
        }

        [Fact]
        public void GetDistanceFromPositionMeasuresToTheOffsetFromTheTargetObject()
        {
            // The target at (0,1) plus the offset (3,3) gives (3,4), which is 5 away from Self at
            // the origin (a 3-4-5 triangle).
            GameObject self = Host.At("Self", 0.0f);
            PlayMakerFSM fsm = Host.Fsm(self, new FsmStateAction[]
            {
                new GetDistanceFromPosition { gameObject = new FsmOwnerDefault(), position = new Vector3(3.0f, 3.0f, 0.0f), targetGameObject = Host.At("Target", 0.0f, 1.0f), storeResult = new FsmFloat("distance") },
            });
            FsmFloat distance = fsm.FsmVariables.AddVariable(new FsmFloat("distance"));

            EngineLoop.RunFrame();
            Assert.Equal(5.0f, distance.Value, 4);
        }

        [Fact]
        public void GetTransformPositionsDifferenceStoresFirstMinusSecond()
        {
            // (4,1) minus (1,5) gives (3,-4,0).
            PlayMakerFSM fsm = Host.Fsm(new GetTransformPositionsDifference
            {
                firstTransform = Host.At("First", 4.0f, 1.0f), secondTransform = Host.At("Second", 1.0f, 5.0f), storePositionsDifference = new FsmVector3("diff"),
            });
            FsmVector3 diff = fsm.FsmVariables.AddVariable(new FsmVector3("diff"));

            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(3.0f, -4.0f, 0.0f), diff.Value);
        }

        [Fact]
        public void ScaleLookAt2dFlipsTheXScaleTowardTheTargetAndIsXScaleLookingAtAgrees()
        {
            // Self is at x 5 with x scale 2, and the target is at x 2, to its left. Positive scale
            // means facing right, so the scale flips to -2.
            GameObject self = Host.At("Self", 5.0f);
            self.transform.localScale = new Vector3(2.0f, 1.0f, 1.0f);
            GameObject target = Host.At("Target", 2.0f, 3.0f);
            PlayMakerFSM fsm = Host.Fsm(self, new FsmStateAction[]
            {
                new ScaleLookAt2d { gameObject = new FsmOwnerDefault(), targetObject = target, positiveScaleOnRight = true, everyFrame = false },
            }, "FINISHED");
            // In FINISHED, the first check uses the target object and reads true. The second uses
            // the point x 9 to the right and must overwrite its true start value with false.
            fsm.Fsm.GetState("FINISHED").AddActions(
                new IsXScaleLookingAt { gameObject = new FsmOwnerDefault(), targetObject = target, targetPosition = new FsmVector3 { UseVariable = true }, storeIsLookingAt = new FsmBool("looking") },
                new IsXScaleLookingAt { gameObject = new FsmOwnerDefault(), targetObject = new FsmGameObject { UseVariable = true }, targetPosition = new Vector3(9.0f, 0.0f, 0.0f), storeIsLookingAt = new FsmBool("lookingRight") });
            FsmBool looking = fsm.FsmVariables.AddVariable(new FsmBool("looking"));
            FsmBool lookingRight = fsm.FsmVariables.AddVariable(new FsmBool("lookingRight") { Value = true });

            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(-2.0f, 1.0f, 1.0f), self.transform.localScale);
            Assert.True(looking.Value);
            Assert.False(lookingRight.Value);
        }

        [Fact]
        public void GetNearestGameObjectInArrayListSkipsObjectsBeyondTheVerticalThreshold()
        {
            // Distances are measured from (1,0). Far is 9 away. Near at (3,0.5) is sqrt(2²+0.5²) =
            // sqrt(4.25). Above at (1,1.5) would be nearest at 1.5, but its vertical gap of 1.5
            // exceeds the threshold of 1, so Near wins at list index 1.
            GameObject far = Host.At("Far", 10.0f);
            GameObject near = Host.At("Near", 3.0f, 0.5f);
            GameObject above = Host.At("Above", 1.0f, 1.5f);
            PlayMakerArrayListProxy proxy = Host.Build<PlayMakerArrayListProxy>(p => p.referenceName = "targets");
            proxy.arrayList.AddRange(new[] { far, near, above });
            PlayMakerFSM fsm = Host.Fsm(new GetNearestGameObjectInArrayList
            {
                arrayListOwner = Host.Target(proxy.gameObject), reference = "targets", sourceObject = Host.At("Source", 0.0f), sourcePosition = new Vector2(1.0f, 0.0f),
                storeNearestObject = new FsmGameObject("nearest"), storeDistance = new FsmFloat("distance"), storeNearestObjectIndex = new FsmInt("index"),
                verticalDistanceThreshold = 1.0f,
            });
            FsmGameObject nearest = fsm.FsmVariables.AddVariable(new FsmGameObject("nearest"));
            FsmFloat distance = fsm.FsmVariables.AddVariable(new FsmFloat("distance"));
            FsmInt index = fsm.FsmVariables.AddVariable(new FsmInt("index"));

            EngineLoop.RunFrame();
            Assert.Same(near, nearest.Value);
            Assert.Equal(Mathf.Sqrt(4.25f), distance.Value, 4);
            Assert.Equal(1, index.Value);
        }

        [Fact]
        public void TheRotateTweensTurnTheObjectOverTheirTimeAndEndExactlyOnTheAngle()
        {
            // Both tweens run linearly for 0.2 s. After five frames the wheel is between 20 and 70
            // degrees on its way to 90 and reports the move phase.
            GameObject wheel = new GameObject("Wheel");
            PlayMakerFSM tween = Host.Fsm(wheel, new FsmStateAction[]
            {
                new TweenAccurateRotateObject
                {
                    objectToMove = new FsmOwnerDefault(), easeType = DTEasingFunctions.Functions.Linear, angle = 90.0f, delay = 0.0f, time = 0.2f,
                    storeInternalState = new FsmInt("phase"), storeSweepedAngle = new FsmFloat("swept"),
                },
            }, "FINISHED");
            tween.FsmVariables.AddVariable(new FsmInt("phase"));
            tween.FsmVariables.AddVariable(new FsmFloat("swept"));
            GameObject gate = new GameObject("Gate");
            PlayMakerFSM legacy = Host.Fsm(gate, new FsmStateAction[]
            {
                new LegacyTweenAccurateRotateObject
                {
                    objectToMove = new FsmOwnerDefault(), easeType = DTEasingFunctions.Functions.Linear, angle = -45.0f, delay = 0.0f, time = 0.2f, finishEvent = E("DONE"),
                },
            }, "DONE");

            EngineLoop.RunFrames(5);
            Assert.Equal("Act", tween.ActiveStateName);
            Assert.InRange(wheel.transform.eulerAngles.z, 20.0f, 70.0f);
            Assert.Equal(TweenAccurateRotateObject.INTERNAL_STATE_MOVE, tween.FsmVariables.GetFsmInt("phase").Value);
            // The gate turns toward -45, and eulerAngles wraps negative angles into 0 to 360, so a
            // midway reading falls between 290 and 340 and it ends at 315.
            Assert.InRange(gate.transform.eulerAngles.z, 290.0f, 340.0f);

            // Within 20 more frames both FSMs must finish, and each rotation must end within 0.01
            // degrees of its target angle.
            Assert.True(Host.RunUntil(() => tween.ActiveStateName == "FINISHED" && legacy.ActiveStateName == "DONE", 20));
            Assert.True(Quaternion.Angle(Quaternion.Euler(0.0f, 0.0f, 90.0f), wheel.transform.rotation) < 0.01f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0.0f, 0.0f, -45.0f), gate.transform.rotation) < 0.01f);
        }

        /// <summary>
        /// Brigade fighters go on layer 8 and all others on layer 9, matching the 1&lt;&lt;8 and
        /// 1&lt;&lt;9 masks that the layer group test maps to those groups. Each gets a
        /// default-size box collider.
        /// </summary>
        private static Character Fighter(string name, CharacterGroup group, float x)
        {
            Character fighter = Host.Build<Character>(c => c.characterGroup = group, name);
            fighter.transform.position = new Vector3(x, 0.0f, 0.0f);
            fighter.gameObject.AddComponent<BoxCollider2D>();
            fighter.gameObject.layer = group == CharacterGroup.BRIGADE ? 8 : 9;
            return fighter;
        }

        /// <summary>
        /// Creates a trigger box centred at x with the given width and a height of 2, used as a
        /// search zone.
        /// </summary>
        private static GameObject Area(float x, float width)
        {
            GameObject area = Host.At("Area", x);
            BoxCollider2D box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(width, 2.0f);
            return area;
        }

        [Fact]
        public void GetNearestEnemyAndGetRandomEnemyPickOnlyEnemiesTouchingTheArea()
        {
            // Self at 0 is OTHER, so the enemies are BRIGADE. The area spans x 1.5 to 4.5.
            // NearHero at 2 and FarHero at 4 touch it. HeroOutside's box at -1 does not. Ally at
            // 1.9 touches it but is not an enemy.
            Host.Build<LastUpdateObserver>();
            Character self = Fighter("Self", CharacterGroup.OTHER, 0.0f);
            Fighter("Ally", CharacterGroup.OTHER, 1.9f);
            Character near = Fighter("NearHero", CharacterGroup.BRIGADE, 2.0f);
            Character far = Fighter("FarHero", CharacterGroup.BRIGADE, 4.0f);
            Fighter("HeroOutside", CharacterGroup.BRIGADE, -1.0f);
            GameObject area = Area(3.0f, 3.0f);
            PlayMakerFSM fsm = Host.Fsm(self.gameObject, new FsmStateAction[]
            {
                new GetNearestEnemy { gameObject = new FsmOwnerDefault(), ignoreOwner = true, areaTriggerGO = area, storeObject = new FsmGameObject("nearest"), storeDistance = new FsmFloat("distance") },
                new GetRandomEnemy { gameObject = new FsmOwnerDefault(), ignoreOwner = true, areaTriggerGO = area, storeObject = new FsmGameObject("random"), storeDistance = new FsmVector3("offset") },
            }, "FINISHED");
            FsmGameObject nearest = fsm.FsmVariables.AddVariable(new FsmGameObject("nearest"));
            FsmFloat distance = fsm.FsmVariables.AddVariable(new FsmFloat("distance"));
            FsmGameObject random = fsm.FsmVariables.AddVariable(new FsmGameObject("random"));
            FsmVector3 offset = fsm.FsmVariables.AddVariable(new FsmVector3("offset"));

            EngineLoop.RunFrame();
            Assert.Equal("FINISHED", fsm.ActiveStateName);
            // The nearest enemy is NearHero at distance 2. The random pick must be one of the two
            // heroes, and its stored offset equals its own x because Self is at the origin.
            Assert.Same(near.gameObject, nearest.Value);
            Assert.Equal(2.0f, distance.Value, 4);
            Assert.Contains(random.Value, new[] { near.gameObject, far.gameObject });
            Assert.Equal(new Vector3(random.Value.transform.position.x, 0.0f, 0.0f), offset.Value);
        }

        [Fact]
        public void LookingForEnemiesSendsFoundOnlyForTheEnemyGroupsLayersInTheArea()
        {
            // The layer group maps BRIGADE to layer bit 8 and OTHER to bit 9. The finally block
            // destroys both ScriptableObjects even if an assertion fails.
            GameDB db = ScriptableObject.CreateInstance<GameDB>();
            try
            {
                db.layerGroup = ScriptableObject.CreateInstance<LayerGroupDB>();
                Host.Set(db.layerGroup, "m_groupLayers", new List<GroupLayer>
                {
                    new GroupLayer { group = CharacterGroup.BRIGADE, layer = 1 << 8 },
                    new GroupLayer { group = CharacterGroup.OTHER, layer = 1 << 9 },
                });
                Func<Character, GameObject, PlayMakerFSM> watch = (watcher, area) => Host.Fsm(watcher.gameObject, new FsmStateAction[]
                {
                    new LookingForEnemies { gameObject = new FsmOwnerDefault(), areaTriggerGO = area, notFoundWaitTime = 0.15f, foundEvent = E("FOUND"), notFoundEvent = E("NOT_FOUND") },
                }, "FOUND", "NOT_FOUND");
                Fighter("Hero", CharacterGroup.BRIGADE, 10.0f);
                Fighter("Ally", CharacterGroup.OTHER, 20.0f);
                // Guard (OTHER) watches an area at 10 and sees the BRIGADE hero, so FOUND. Sentry
                // watches an area at 20 that holds only an OTHER ally, so NOT_FOUND after one
                // frame.
                PlayMakerFSM seesHero = watch(Fighter("Guard", CharacterGroup.OTHER, 0.0f), Area(10.0f, 2.0f));
                PlayMakerFSM seesAlly = watch(Fighter("Sentry", CharacterGroup.OTHER, 0.0f), Area(20.0f, 2.0f));

                EngineLoop.RunFrame();
                Assert.Equal("FOUND", seesHero.ActiveStateName);
                Assert.Equal("NOT_FOUND", seesAlly.ActiveStateName);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(db.layerGroup);
                UnityEngine.Object.DestroyImmediate(db);
            }
        }

        [Fact]
        public void IsInformationDeclaredFindsADeclarationInTheScaledAreaFilteredByTagAndExclusion()
        {
            // The 2x2 box is scaled 2 in x, so it covers x -2 to 2. Guard's declarer at 2.4 has a
            // 1-wide box starting at 1.9, so it is found only if the scale is applied. Other at
            // 0.5 is inside but has the wrong tag.
            GameObject area = Host.At("Watch", 0.0f);
            area.AddComponent<BoxCollider2D>().size = new Vector2(2.0f, 2.0f);
            area.transform.localScale = new Vector3(2.0f, 1.0f, 1.0f);
            Func<string, float, GameObject> declarer = (tag, x) =>
            {
                InformationDeclarer d = Host.Build<InformationDeclarer>(i =>
                {
                    i.tag = new ObjectId(tag);
                    i.Declarations.Add(new ObjectId("Alarm"));
                }, tag);
                d.transform.position = new Vector3(x, 0.0f, 0.0f);
                d.gameObject.AddComponent<BoxCollider2D>();
                return d.gameObject;
            };
            GameObject guard = declarer("Guard", 2.4f);
            declarer("Other", 0.5f);
            Func<FsmOwnerDefault, PlayMakerFSM> search = excluded =>
            {
                PlayMakerFSM f = Host.Fsm(new IsInformationDeclared
                {
                    searchArea = area, tag = "Guard", alliesMaxNumber = 30, excluded = excluded, declaration = "Alarm",
                    storeDeclarationFound = new FsmBool("found"), declarationFound = E("FOUND"), declarationNotFound = E("NOT_FOUND"),
                }, "FOUND", "NOT_FOUND");
                // found starts true, so the not-found case must actively write false.
                f.FsmVariables.AddVariable(new FsmBool("found") { Value = true });
                return f;
            };
            // An owner that points at an unset variable excludes nothing. Excluding the guard
            // leaves no match, so NOT_FOUND is sent.
            PlayMakerFSM finds = search(new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject, GameObject = new FsmGameObject { UseVariable = true } });
            PlayMakerFSM excludes = search(Host.Target(guard));

            EngineLoop.RunFrame();
            Assert.Equal("FOUND", finds.ActiveStateName);
            Assert.True(finds.FsmVariables.GetFsmBool("found").Value);
            Assert.Equal("NOT_FOUND", excludes.ActiveStateName);
            Assert.False(excludes.FsmVariables.GetFsmBool("found").Value);
        }

        [Fact]
        public void WaitLoadCompleteHoldsTheStateUntilTheLevelLoadCompletes()
        {
            // A load of Forest is started, and the test waits until the level reports the load
            // incomplete, so the action starts in the middle of the load. DontDestroyOnLoad keeps
            // the FSM's object alive through the scene change.
            CoreFlowTests.BuildLoadingBoot();
            LevelSystem.Instance.SceneToLoad = "Forest";
            Assert.True(LevelSystem.Instance.DoLoadAsync());
            Assert.True(Host.RunUntil(() => !LevelSystem.Instance.IsLoadComplete()));
            PlayMakerFSM fsm = Host.Fsm(new WaitLoadComplete(), "FINISHED");
            UnityEngine.Object.DontDestroyOnLoad(fsm.gameObject);
            EngineLoop.RunFrame();
            // The action holds the FSM in Act during the load and sends FINISHED only once the
            // load has completed.
            Assert.Equal("Act", fsm.ActiveStateName);

            Assert.True(Host.RunUntil(() => fsm.ActiveStateName == "FINISHED"));
            Assert.True(LevelSystem.Instance.IsLoadComplete());
        }

        [Fact]
        public void SetPauseInGameCreditsAndCutsceneStateActionsChangeTheGameState()
        {
            // The subscription records every state change in order, so exactly two changes are
            // expected: credits, then cutscene.
            GameState gameState = Host.Build<GameState>();
            List<EState> changes = new List<EState>();
            gameState.SubscribeToGameChangeStateEvent(changes.Add);
            PlayMakerFSM fsm = Host.Fsm(new SetPauseInGameCreditsState(), "CUTSCENE");
            fsm.Fsm.GetState("CUTSCENE").AddActions(new SetPauseInGameCutsceneState());

            EngineLoop.RunFrame();
            Assert.True(gameState.IsPauseInGameCreditsState());
            fsm.SendEvent("CUTSCENE");
            EngineLoop.RunFrame();
            Assert.True(gameState.IsPauseInGameCutsceneState());
            Assert.Equal(new[] { EState.ePauseInGameCredits, EState.ePauseInGameCutscene }, changes);
        }

        [Fact]
        public void FlowManagerTransitionsReachItsFsm()
        {
            // The FSM's states are added in the build callback, before the first frame.
            // ProceedTransition must follow ToNextPage from Title to Menu, and MakeTransition
            // sends the named event Back.
            FlowManager flow = Host.Build<FlowManager>(f =>
            {
                Fsm fsm = f.GetComponent<PlayMakerFSM>().Fsm;
                fsm.AddState("Title").AddTransition("ToNextPage", "Menu");
                fsm.AddState("Menu").AddTransition("Back", "Title");
            });
            EngineLoop.RunFrame();

            flow.ProceedTransition();
            Assert.Equal("Menu", flow.myFSM.ActiveStateName);
            flow.MakeTransition("Back");
            Assert.Equal("Title", flow.myFSM.ActiveStateName);
        }
    }
}
