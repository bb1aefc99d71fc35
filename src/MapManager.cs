/*
 * Builds the quest map from scene objects and moves the camera between a map view and a battle
 * view. Initialize collects the region controllers, quest nodes and quest paths, sorts them by
 * quest ID, links each node to its region and groups path section transforms into per-creature
 * areas. Methods that index questNodes or questPaths need Initialize to have run first;
 * SetCameraRailPosition and OnLevelWasLoaded call it when needed. The viewMode field gates input,
 * so drags and quest selection act only in Map mode, and it reads Transitioning while a camera
 * coroutine runs. Path progress goes to each region's QuestPathController, and an action stored by
 * AnimateQuestPathProgress fires once when a region calls PathAnimationComplete.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using HutongGames.PlayMaker;

public class MapManager : Singleton<MapManager>
{
    /// <summary>
    /// MoveToMapView and MoveToBattleView set Transitioning before the camera moves, so during the
    /// move neither early return fires and OnDrag and QuestNodeSelected do nothing.
    /// </summary>
    private enum ViewMode : int
    {
        Map,
        Battle,
        Transitioning
    }

    public GameObject mapHolder;
    public Transform rewardBox;

    public Transform camTransform;
    public Transform mapCamTarget;
    public Transform battleCamTarget;

    public Transform mapScrollView;
    public Light directionalLight;
    /// <summary>
    /// SetCreatureID multiplies this by the creature ID: creature 2 at a distance of 50 puts the
    /// scroll view at x = 100.
    /// </summary>
    public float xDistanceBetweenAreas;
    public float xDeltaToSwipe;
    public float dragSpeedX;
    public float dragSpeedY;
    public float dragFrictionX;
    public float dragFrictionY;

    public CreatureArea[] areas;

    private ViewMode viewMode;
    private bool initialized;
    private bool hasPlayerData;
    /// <summary>
    /// OnDrag sets these from the pointer delta scaled by dragSpeedX and dragSpeedY, and OnTouch
    /// zeroes them.
    /// </summary>
    private float dragVelocityX, dragVelocityY;
    private int swipeDirection;
    /// <summary>
    /// Set from the current quest's creature in PlayerStatsDownloaded or by SetCreatureID, then
    /// passed to MapUIManager.SetPvpCreature.
    /// </summary>
    private int currentCreatureID;

    private int tutorialQuestID;
    private int tutorialQuestProgress;

    private List<QuestPathController> regions;
    private List<QuestNodeController> questNodes;
    private List<QuestPath> questPaths;
    /// <summary>
    /// A one-shot action. PathAnimationComplete invokes it and then clears it.
    /// </summary>
    private Action onCompletePathAnimation;

    public bool IsCameraMoving { get; private set; }

    [Header("QuestNodeForAchievement")]
    public int afterFinishLariumQuestNumber;

    /// <summary>
    /// Turns off the BloomPro component on the camera if it has one.
    /// </summary>
    private void Awake()
    {
		var bloom = camTransform.GetComponent<BloomPro> ();
		if (bloom != null) {
			bloom.enabled = false;
		}

    }

    public void Initialize()
    {
        // Guarded so that repeated calls from OnLevelWasLoaded and SetCameraRailPosition rebuild
        // nothing.
        if (initialized)
            return;
        
        initialized = true;
        
        mapHolder.SetActive(true);
               
        regions = new List<QuestPathController>(GameObject.FindObjectsOfType<QuestPathController>());
        // Sorts by the questID of each region's first quest path, so every region needs at least
        // one entry in questPaths.
        regions.Sort((QuestPathController a, QuestPathController b) => a.questPaths[0].questID.CompareTo(b.questPaths[0].questID));

        questNodes = new List<QuestNodeController>(GameObject.FindObjectsOfType<QuestNodeController>());
        // After sorting, questNodes[questID] is used as the node for that quest, which holds only
        // if node IDs run 0, 1, 2 and so on with no gaps.
        questNodes.Sort((QuestNodeController a, QuestNodeController b) => a.questID.CompareTo(b.questID));
        
        questPaths = new List<QuestPath>(questNodes.Count);

        foreach (var region in regions)
        {
            questPaths.AddRange(region.questPaths);

            foreach (var questPath in region.questPaths)
            {
                // A path whose questID is past the node count is still added to questPaths but is
                // linked to no node.
                if (questPath.questID < questNodes.Count)
                {
                    // AssignQuest stores the region on the node; later code reaches a quest's
                    // QuestPathController through questNodes[i].region.
                    questNodes[questPath.questID].AssignQuest(questPath.questID, region);
                }
            }
        }

        // The sort lets GetRailPosition and SetCameraRailPosition treat questPaths[questID] as
        // that quest's path.
        questPaths.Sort((QuestPath a, QuestPath b) => a.questID.CompareTo(b.questID));

        var quests = SingletonPersistent<GameManager>.Instance.quests;

        var path = new List<Transform>();
        // Walks the paths in quest order and collects section transforms until the quest's
        // creature ID changes, then gives the group and its largest z to areas[old creature ID].
        // With quests 0 and 1 on creature 0 and quest 2 on creature 1, areas[0] gets the sections
        // of quests 0 and 1.
        var creatureID = areas[0].creatureID;

        // Starts at 0 and is reset to 0, so an area whose sections all sit at negative z is
        // recorded with a maxZ of 0.
        float areaMaxZ = 0f;

        Transform pathChild;

        foreach (var questPath in questPaths)
        {
            var newCreatureID = quests[questPath.questID].QuestCreatureID;

            if (creatureID != newCreatureID)
            {
                areas[creatureID].Init(areaMaxZ, path.ToArray());

                creatureID = newCreatureID;
                path.Clear();
                areaMaxZ = 0f;
            }

            foreach (var pathSection in questPath.pathSections)
            {
                pathChild = pathSection.transform;
                areaMaxZ = Mathf.Max(areaMaxZ, pathChild.position.z);
                path.Add(pathChild);
            }
        }       

        // The group still open after the loop goes to the last entry of the areas array.
        areas[areas.Length - 1].Init(areaMaxZ, path.ToArray());

        // Leaves the map in map view with the rail at the start of quest 0.
        MoveMapCameraToPathStart();
    }

    public bool DoesPathExistForQuest(int questID)
    {
        // Gives false for negative IDs, for IDs past the node list and for a destroyed node.
        return questID >= 0 && questID < questNodes.Count && questNodes[questID] != null;
    }

    void OnLevelWasLoaded(int level)
    {
        // Acts only in the main gameplay scene, once quests have loaded and StartupManager has
        // cleared IsStartup.
        if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene && SingletonPersistent<GameManager>.Instance.quests != null && !StartupManager.IsStartup)
        {
            if (!initialized)
            {
                Initialize();
            }

            PlayerStatsDownloaded();
        }        
    }

    public void PlayerStatsDownloaded()
    {
        // Positioning the scroll view runs once. The pagination and PvP creature below are
        // refreshed on every call.
        if (!hasPlayerData)
        {
            hasPlayerData = true;

            var quests = SingletonPersistent<GameManager>.Instance.quests;
            var currentQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
            var cardsKilled = SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled;
            currentCreatureID = quests[currentQuest].QuestCreatureID;

            if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
            {
                Transform cardTransform = GetRailPosition(currentQuest, cardsKilled);
                // Places the scroll view 6 units back along z from the rail point for the current
                // quest and its cards killed.
                mapScrollView.transform.localPosition = cardTransform.position - new Vector3(0f, 0f, 6f);
            }
        }

        if (SingletonPersistent<GameManager>.Instance.IsMainGameplayScene)
        {
            // The page count is the current quest's creature ID plus one: creature 2 gives 3
            // pages.
            Singleton<MapUIManager>.Instance.InitPagination(SingletonPersistent<GameManager>.Instance.quests[SingletonPersistent<GameManager>.Instance.playerStats.currentQuest].QuestCreatureID + 1);

            Singleton<MapUIManager>.Instance.SetPvpCreature(currentCreatureID);
        }
    }

    public void SetCreatureID(int creatureID)
    {
        currentCreatureID = creatureID;

        Vector3 pos = mapScrollView.localPosition;
        pos.x = creatureID * xDistanceBetweenAreas;
        mapScrollView.localPosition = pos;
    }

    public void ShowMap(bool visible)
    {
        mapHolder.SetActive(visible);
    }

    /// <summary>
    /// If the view is already Map, the callback runs at once and no motion starts.
    /// </summary>
    public void MoveToMapView(Action onComplete = null)
    {
        if (viewMode == ViewMode.Map)
        {
            if (onComplete != null) onComplete();
            return;
        }

        if(directionalLight.intensity == 0)
        {
            // iTween calls TweenDirectionalLight by name on each update, so that method must keep
            // its name. The fade from 0 to 0.81 over 0.5 seconds runs only when the light is fully
            // off.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 0.81f, "time", .5f, "onupdate", "TweenDirectionalLight"));
        }

        viewMode = ViewMode.Transitioning;

        StartCoroutine(CameraMotion(mapCamTarget, delegate
        {
            viewMode = ViewMode.Map;

            if (onComplete != null)
                onComplete();
        }));
    }

    public void MoveToBattleView(Action onComplete = null)
    {
        if (viewMode == ViewMode.Battle)
        {
            if (onComplete != null) onComplete();
            return;
        }

        if(directionalLight.intensity != 0f)
        {
            // Fades the light from its current intensity to 0 over 0.5 seconds. The battle view
            // runs with the light off.
            iTween.ValueTo(gameObject, iTween.Hash("from", directionalLight.intensity, "to", 0f, "time", .5f, "onupdate", "TweenDirectionalLight"));
        }

        viewMode = ViewMode.Transitioning;

        StartCoroutine(CameraMotion(battleCamTarget, delegate
        {
            viewMode = ViewMode.Battle;

            if (onComplete != null)
                onComplete();
        }));
    }

    IEnumerator CameraMotion(Transform target, Action onComplete)
    {
        IsCameraMoving = true;

        // The move and the rotation run in parallel with the same duration, and only the rotation
        // is awaited, so the callback relies on both durations matching.
        StartCoroutine(Auto.MoveTo(camTransform, target.localPosition, SingletonPersistent<GameManager>.Instance.pathCameraMoveTime, Ease.QuadInOut));
        yield return StartCoroutine(Auto.RotateTo(camTransform, target.localRotation, SingletonPersistent<GameManager>.Instance.pathCameraMoveTime, Ease.QuadInOut));

        IsCameraMoving = false;

        if (onComplete != null)
            onComplete();
    }

    public void OnDrag(UnityEngine.EventSystems.BaseEventData eventData)
    {
        if (viewMode == ViewMode.Map)
        {
            // The cast throws if the event data is not pointer event data.
            var pointerEventData = (UnityEngine.EventSystems.PointerEventData)eventData;

            dragVelocityX = pointerEventData.delta.x * dragSpeedX;
            dragVelocityY = pointerEventData.delta.y * dragSpeedY;
        }
    }

    public void OnTouch(UnityEngine.EventSystems.BaseEventData eventData)
    {
        dragVelocityX = dragVelocityY = 0f;
    }

    public void CompleteNode(int questID)
    {
        // IDs at or past the node count are ignored. A negative ID throws.
        if (questID < questNodes.Count)
        {
            questNodes[questID].QuestCompleted(questID);
        }
    }

    public void QuestNodeSelected(int selectedQuestID)
    {  
        // Selection does nothing unless the view is Map, so taps during a camera move or in battle
        // are dropped. The analytics event is sent before any check.
        if (viewMode == ViewMode.Map)
        {
			SingletonPersistent<AnalyticsManager> .Instance.SendEvent("enter_quest", selectedQuestID);
			
            if (!SingletonPersistent<GameManager>.Instance.IsPlayerLoggedIn())
            {
                PlayMakerFSM.BroadcastEvent("GoToNextMapNode");
                Debug.Log("Play maker go to next map node");
            }
            else
            {
                var quest = SingletonPersistent<GameManager>.Instance.quests[selectedQuestID];

                bool isQuestActionAvailable = true;

                // A quest past the player's current quest is locked, and so is a node that has no
                // region.
                if (quest.QuestID > SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
                {
                    isQuestActionAvailable = false;
                }


                // Indexes the node by quest.QuestID, not by selectedQuestID.
                QuestPathController region = questNodes[quest.QuestID].region;
                if (region == null)
                {
                    isQuestActionAvailable = false;
                }

                if (isQuestActionAvailable == false)
                {
                    Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mMapNodeNotAvailable");

                    return;
                }

                if (SingletonPersistent<GameManager>.Instance.playerStats.currentQuestEnergy >= quest.QuestEnergyCost)
                {
                    if (SingletonPersistent<GameManager>.Instance.IsPlayerFormationValid())
                    {
                        Singleton<LoadingScreenUIManager>.Instance.Loading(true);

                        SingletonPersistent<GameManager>.Instance.RequestQuestDetails(quest.QuestID);

                        // A replayed earlier quest starts at the rail start (0). The current quest
                        // resumes at the player's cards killed in that area.
                        var log = 0;

                        if (quest.QuestID == SingletonPersistent<GameManager>.Instance.playerStats.currentQuest)
                        {
                            log = SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled;
                        }

                        // Starts the battle camera move and the rail move together. The rail
                        // motion moves mapScrollView and only rotates the camera.
                        MoveToBattleView(null);

                        SetCameraRailPosition(quest.QuestID, log);                                                     
                    }
                    else
                    {
                        Singleton<MessageScreenUIManager>.Instance.ShowMessagePanelLocalized(true, "mNoDeckFormation");

                        return;
                    }                      
                }	
                else
                {
                    // Not enough energy opens the energy refill screen and does not start the
                    // quest.
                    Debug.Log("no energy on map");
                    //MVP - Direct to refill screen
                    Singleton<UIManager>.Instance.ChangeUIState(UIStateType.EnergyRefill, true);
                }
            }           
        }
    }

    public void UpdateQuestNodeProgress()
    {
        int currentQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;

        for (int i = 0; i < questNodes.Count; i++)
        {
            // Marks every node up to and including the current quest as Completed: with current
            // quest 3, nodes 0 to 3 are Completed and nodes 4 and up are NotCompleted.
            questNodes[i].SetCompletedStatus(currentQuest < i ? 
                QuestCompletionStatus.NotCompleted : QuestCompletionStatus.Completed);
        }
    }

    public void UpdateQuestPathProgress()
    {
        int currentQuest = SingletonPersistent<GameManager>.Instance.playerStats.currentQuest;
        float currentAreaKilled = SingletonPersistent<GameManager>.Instance.playerStats.currentAreaCardsKilled;

        for (int i = 0; i < questNodes.Count; i++)
        {
            // Earlier quests are fully lit, the current quest is lit by its cards killed, and
            // later quests are passed 0. UpdatePathSections only turns sections on, so passing 0
            // leaves lit sections lit.
            if (currentQuest > i)
            {
                questNodes[i].region.SetPathSectionComplete(i);
            }           
            else if (currentQuest == i)
            {
                questNodes[i].region.UpdatePathSections(currentAreaKilled, i);
            }
            else
            {
                questNodes[i].region.UpdatePathSections(0f, i);
            }
        }
    }

    public void AnimateQuestPathProgress(int questID, float progress, bool animate = false, Action onComplete = null)
    {
        // A null callback leaves any earlier pending callback in place.
        if(onComplete != null)
        {
            onCompletePathAnimation = onComplete;
        }

        questNodes[questID].region.UpdatePathSections(progress, questID, animate);
    }

    public Transform GetRailPosition(int questID, int areaCardsKilled)
    {
        var path = questPaths[questID].pathSections;

        var quest = SingletonPersistent<GameManager>.Instance.quests[questID];
        // Progress is the share of the area's cards killed, and a count of 0 skips the division.
        // With 5 sections and 2 of 4 cards killed, progress is 0.5 and the index is (5 - 1) * 0.5
        // = 2.
        var progress = areaCardsKilled > 0 ? (float)areaCardsKilled / (float)quest.QuestAreaCardTotal : 0f;

        return path[(int)((path.Length - 1) * progress)].transform;
    }

    public void SetCameraRailPosition(int questID, int areaCardsKilled, Action onComplete = null)
    {
        if (!initialized)
            Initialize();

        var questPath = questPaths[questID];
        var path = questPath.pathSections;

        var progress = 0f;

        if (areaCardsKilled > 0)
        {
            var quest = SingletonPersistent<GameManager>.Instance.quests[questID];
            progress = (float)areaCardsKilled / (float)quest.QuestAreaCardTotal;
        }
       
        // Uses the same truncated index as GetRailPosition, so the camera and the reward box land
        // on the same section.
        var nodeIndex = (int)((path.Length-1) * progress);

        var nodeTransform = path[nodeIndex].transform;
        
        Transform linkedNodeTransform = nodeTransform;

        // The camera faces the next section, or the first section of the next quest when on the
        // last section. On the final quest's last section it keeps its current rotation.
        if (nodeIndex < path.Length - 1)
        {
            linkedNodeTransform = path[nodeIndex + 1].transform;
        }
        else if ( questID < questPaths.Count -1)
        {
            linkedNodeTransform = questPaths[questID + 1].pathSections[0].transform;            
        }

        Quaternion lookAt;
        if (nodeTransform != linkedNodeTransform)
        {
            lookAt = Quaternion.LookRotation(linkedNodeTransform.position - nodeTransform.position, Vector3.up);
        }
        else
        {
            lookAt = camTransform.localRotation;
        }
        
        // Multiplying on the right pitches the view 12 degrees down about its own x axis.
        lookAt = lookAt * Quaternion.Euler(12f, 0f, 0f);

        StartCoroutine(RailMotion(nodeTransform.position, lookAt, onComplete));
    }

    IEnumerator RailMotion(Vector3 position, Quaternion rotation, Action onComplete)
    {        
        StartCoroutine(Auto.RotateTo(camTransform, rotation, SingletonPersistent<GameManager>.Instance.pathCameraMoveTime, Ease.QuadInOut));
        // Flattens the target to y = 0, so the scroll view moves only in the ground plane.
        position.y = 0f;
        // Only the move is awaited. The rotation has the same duration, so both end together
        // before the callback runs.
        yield return StartCoroutine(Auto.MoveTo(mapScrollView, position, SingletonPersistent<GameManager>.Instance.pathCameraMoveTime, Ease.QuadInOut));

        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void ShowRewardBox(int questID, int progress, bool show)
    {
        this.rewardBox.gameObject.SetActive(show);
        if (show)
        {
            // Places the box at the same rail point the camera uses for that quest and progress.
            var nodeTransform = GetRailPosition(questID, progress);
            this.rewardBox.transform.position = nodeTransform.position;
        }
    }

    private void LateUpdate()
    {
        // Outside battle view the box is hidden. In battle it is hidden once the scroll view's z
        // reaches the box's z.
        if (viewMode != ViewMode.Battle && rewardBox.gameObject.activeSelf)
        {
            rewardBox.gameObject.SetActive(false);
        }
        else if( viewMode == ViewMode.Battle && rewardBox.gameObject.activeSelf)
        {
            var pos = mapScrollView.position;

            if( pos.z >= rewardBox.position.z)
            {
                rewardBox.gameObject.SetActive(false);
            }
        }
    }

    public void PathAnimationComplete()
    {
        if(onCompletePathAnimation != null)
        {
            // The field is cleared after the invoke, so a callback that registers a new callback
            // through AnimateQuestPathProgress has it removed.
            onCompletePathAnimation();

            onCompletePathAnimation = null;
        }
    }

    public void TutorialMoveMapCameraToBattle(int questID, int progress)
    {
        // Quirk. Tutorial lessons are 1 based, not 0 based.
        tutorialQuestID = questID + 1;
        tutorialQuestProgress = progress;

        MoveToBattleView(null);
        // Runs the same battle transition and rail move as a normal quest selection.
        SetCameraRailPosition(questID, progress);
    }

    public void MoveMapCameraToPathStart()
    {
        MoveToMapView(null);
        SetCameraRailPosition(0, 0);
    }

    private void TweenDirectionalLight(float newValue)
    {
        // iTween calls this by name through the onupdate key.
        directionalLight.intensity = newValue;
    }
}

/// <summary>
/// Edited in the inspector. maxZ and path are NonSerialized because MapManager.Initialize fills
/// them at runtime through Init.
/// </summary>
[Serializable]
public class CreatureArea
{
    public int landID;
    public int creatureID;
    public Transform container;
    [NonSerialized]
    public float maxZ;
    [NonSerialized]
    public Transform[] path;

    public void Init(float maxZ, Transform[] path)
    {
        this.maxZ = maxZ;
        this.path = path;
    }
}
