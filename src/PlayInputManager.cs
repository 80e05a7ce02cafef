/*
 * Turns pointer input in the play scene into camera movement and map actions, with manager
 * components found by tag on first use and then cached. FixedUpdate keeps the follow camera on the
 * average map node of the player units. Update works in order: it ignores presses that start over
 * UI, records press and release, pans the camera while dragging, drops a camera target when a held
 * pointer moves, and treats a short press and release as a tap. A tap picks one terrain block
 * under the pointer and then either spawns the waiting unit onto a camp_a green zone or places the
 * flag there.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EllaLor
{
    public class PlayInputManager : MonoBehaviour
    {
        /// <summary>
        /// Each accessor searches the scene for its tagged object only while the cached field is
        /// null and reuses the component afterwards; a destroyed component compares equal to null
        /// in Unity, so it is looked up again. A missing tag makes the lookup throw rather than
        /// return null.
        /// </summary>
        StageManager _sm;
        public StageManager sm
        {
            get
            {
                if (_sm == null)
                {
                    _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                }
                return _sm;
            }
        }

        UIManager _uim;
        public UIManager uim
        {
            get
            {
                if (_uim == null)
                {
                    _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                }
                return _uim;
            }
        }

        PlayManager _pm;
        PlayManager pm
        {
            get
            {
                if (_pm == null)
                {
                    _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                }
                return _pm;
            }
        }

        PlayUIManager _pum;
        public PlayUIManager pum
        {
            get
            {
                if (_pum == null)
                {
                    _pum = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
                }
                return _pum;
            }
        }

        UnitManager _um;
        public UnitManager um
        {
            get
            {
                if (_um == null)
                {
                    _um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
                }
                return _um;
            }
        }
        CameraController _cc;
        public CameraController cc
        {
            get
            {
                if (_cc == null)
                {
                    _cc = GameObject.FindGameObjectWithTag("CameraController").GetComponent<CameraController>();
                }
                return _cc;
            }
        }

        /// <summary>
        /// Screen position of the last press; the tap test compares the release position against
        /// it.
        /// </summary>
        Vector3 mouseDownPosition;
        public bool isMouseDown = false;
        /// <summary>
        /// Pointer position from the previous pan step; each frame's pan moves by the difference
        /// from it.
        /// </summary>
        public Vector3 beforeMousePosition;
        /// <summary>
        /// Scale from pixels of pointer movement to camera translation units.
        /// </summary>
        public float cameraPanSpeed = 0.1f;

        private void FixedUpdate()
        {
            // Runs only while no drag is in progress, no single unit is targeted and follow mode
            // is on; the Count check keeps the average from dividing by zero.
            if (isMouseDown == false &&
                cc.targetUnitMovement == null &&
                pm.isFollowCamera == true &&
                um.playerUnitComponents.Count > 0)
            {
                int averageX = 0;
                int averageY = 0;
                foreach (UnitThinker ut in um.playerUnitComponents)
                {
                    averageX += ut.unitMovement.mapNode.x;
                    averageY += ut.unitMovement.mapNode.y;
                }
                // Integer sums are divided as floats and then truncated toward zero: x values 3
                // and 6 give 4.5, stored as 4.
                MapNode cameraMapNode = new MapNode(
                    (int)((float)averageX / um.playerUnitComponents.Count),
                    (int)((float)averageY / um.playerUnitComponents.Count));
                cc.followCameraMapNode = cameraMapNode;
            }
        }

        void Update()
        {
            // A press that starts over UI is ignored, but once a drag has begun the check is
            // skipped, so dragging across UI keeps panning.
            if (isMouseDown == false &&
                IsUITouched())
            {
                return;
            }

            #region "Mouse Down"
            if (Input.GetMouseButtonDown(0))
            {
                isMouseDown = true;
                mouseDownPosition = Input.mousePosition;
                beforeMousePosition = Input.mousePosition;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                isMouseDown = false;
            }
            #endregion

            // Mouse Drag Action
            if (isMouseDown == true &&
                cc.targetUnitMovement == null &&
                pm.isFollowCamera == false)
            {
                // The frame's screen delta is rotated by a fixed Euler(0, 40, 45) and only its x
                // and y are kept. These are negated and scaled by cameraPanSpeed, then applied
                // along the controller's local x and z axes, since Translate defaults to local
                // space.
                Vector3 deltaPosition = Input.mousePosition - beforeMousePosition;
                Vector2 rotateDeltaPosition = Quaternion.Euler(0, 40, 45) * deltaPosition;
                cc.transform.Translate(-rotateDeltaPosition.x * cameraPanSpeed, 0, -rotateDeltaPosition.y * cameraPanSpeed);
                beforeMousePosition = Input.mousePosition;
                cc.AdjustCameraBound();
            }
            else if (isMouseDown == false &&
                cc.targetUnitMovement == null &&
                pm.isFollowCamera == true)
            {
            }
            else if (isMouseDown == true &&
                cc.targetUnitMovement != null &&
                Input.mousePosition != beforeMousePosition)
            {
                cc.targetUnitMovement = null;
                uim.dockPanel.SelectDockListItem(null);
            }

            // Squared distance between the press and the current position. Under 10 means less
            // than about 3.2 pixels: a 3-pixel move gives 9 and counts as a tap, while a 4-pixel
            // move gives 16 and does not.
            Vector3 deltaMousePosition = mouseDownPosition - Input.mousePosition;
            float deltaMousePositionMagnitude = deltaMousePosition.sqrMagnitude;

            if (Input.GetMouseButtonUp(0) && deltaMousePositionMagnitude < 10f)
            {
                RoomModel currentRoomData = sm.currentRoomData;

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // RaycastAll returns every collider on the ray; only trigger colliders on the
                // Terrain layer that carry a BlockComponent are considered.
                RaycastHit[] hits = Physics.RaycastAll(ray);
                BlockComponent standBlockComponent = null;
                MapNode standMapnode = new MapNode(0, 0);

                if (hits.Length > 0)
                {
                    for (int i = 0;i < hits.Length; i++)
                    {
                        if (hits[i].collider.isTrigger == true &&
                            hits[i].collider.gameObject.layer == LayerMask.NameToLayer("Terrain"))
                        {
                            BlockComponent blockComponent = hits[i].collider.gameObject.GetComponent<BlockComponent>();
                            if (blockComponent != null)
                            {
                                // The first block found is kept, and a later one replaces it if
                                // its x is larger, or failing that if its y is larger. Hits at
                                // (2,5), (3,1) and (3,4) in that order end on (3,4): (3,1) wins on
                                // x, then (3,4) wins on y.
                                if (standBlockComponent == null)
                                {
                                    standBlockComponent = blockComponent;
                                    standMapnode = blockComponent.mapNode;
                                }
                                else if (blockComponent.mapNode.x > standMapnode.x)
                                {
                                    standBlockComponent = blockComponent;
                                    standMapnode = blockComponent.mapNode;
                                }
                                else if (blockComponent.mapNode.y > standMapnode.y)
                                {
                                    standBlockComponent = blockComponent;
                                    standMapnode = blockComponent.mapNode;
                                }
                            }
                        }
                    }
                }

                if (standBlockComponent != null)
                {
                    // The terrain type comes from the room's meta grid at the chosen block.
                    // Spawning also requires the node to be standable and of one of four ground
                    // types.
                    MapTerrainType mapTerrainType = (MapTerrainType)currentRoomData.metaNode[standBlockComponent.mapNode.x, standBlockComponent.mapNode.y].terrainType;
                    if (currentRoomData.GetStandStatus(standBlockComponent.mapNode) == true)
                    {
                        if (mapTerrainType == MapTerrainType.grass ||
                            mapTerrainType == MapTerrainType.dirt ||
                            mapTerrainType == MapTerrainType.pebble ||
                            mapTerrainType == MapTerrainType.rock)
                        {
                            if (um.isWaitUnitSpawn == true)
                            {
                                // A spawn needs a thing on that node that is a green zone of
                                // camp_a. objectType and camp are stored as strings and parsed to
                                // enums, and parsing throws if a string names no member.
                                List<SYNONEX.ObjectProperty> opList = currentRoomData.GetThingOpListFromMapNode(standBlockComponent.mapNode);
                                if (opList != null)
                                {
                                    foreach (SYNONEX.ObjectProperty op in opList)
                                    {
                                        ThingType thingType = (ThingType)System.Enum.Parse(typeof(ThingType), op.objectType);
                                        if (thingType == ThingType.greenzone &&
                                            (Camp)System.Enum.Parse(typeof(Camp), op.camp) == Camp.camp_a)
                                        {
                                            UnitModel unitModel = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(um.isWaitUnitId);
                                            UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(um.isWaitUnitId);
                                            UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitModel.unitType, unitMeta.level);
                                            // TrySpawnPlayerUnit returns null on failure; then
                                            // nothing is charged and the loop tries the remaining
                                            // things on the node. On success sp is deducted, the
                                            // wait state is left, the dock slot is marked running,
                                            // the camera targets the new unit and its attack
                                            // range, finger marker and spell control are shown.
                                            // break stops after one spawn.
                                            if (um.TrySpawnPlayerUnit(um.isWaitUnitId, standMapnode, unitUpgrade.sp) != null)
                                            {
                                                pm.AddSp(-unitUpgrade.sp);
                                                uim.UpdateSpUI(pm.maxSp, pm.currentSp);
                                                um.WaitUnitSpawnState(false);
                                                // These lines still read um.isWaitUnitId after
                                                // WaitUnitSpawnState(false) has run, so they rely on
                                                // that id keeping its value.
                                                Formation formation = RepositoryManager.Instance.GetFormation(um.isWaitUnitId);
                                                uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_running"));

                                                UnitThinker selectedUnitThinker = um.playerUnitComponentDictionary[um.isWaitUnitId];
                                                cc.SetTarget(selectedUnitThinker.unitMovement);

                                                uim.UpdateAttackGrid(selectedUnitThinker);
                                                uim.attackRange.SetAttackRangeActive(true);
                                                selectedUnitThinker.unitHealth.healthUI.SetFingerActive(true);
                                                pum.dockPanel.dockUnitWrapperDictionary[unitModel.unitId].SetSpellActive(true);
                                                pum.dockPanel.dockUnitWrapperDictionary[unitModel.unitId].SetLabelActive(false);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Flag placement sits outside the terrain and stand checks: any tapped block
                    // with a BlockComponent can take the flag when no spawn is pending and flag
                    // use is on.
                    if (um.isWaitUnitSpawn == false &&
                        pm.isUseFlag == true)
                    {
                        pum.flag.SetFlagPosition(currentRoomData, standBlockComponent.mapNode);
                        pum.flag.SetFlagActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Raycasts the UI event system at the pointer. A hit counts as UI only if its object has
        /// an Image and is not on the HealthUI layer, so unit health bars do not block map input;
        /// hits without an Image are ignored.
        /// </summary>
        bool IsUITouched()
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);

            for (int i = 0; i < results.Count; i++)
            {
                if (results[i].gameObject.GetComponent<Image>() != null)
                {
                    if (results[i].gameObject.layer != LayerMask.NameToLayer("HealthUI"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
