/*
 * Finds world positions for quest waypoints from a child hierarchy under this object: one child
 * per quest ID, under it one child per scene name, and under that markers named 'stage' or
 * 'stage.task'. On start it enables only the scene groups matching the loaded scene and checks
 * every marker name against the quest system, logging the ones that don't exist.
 * GetActiveQuestTarget maps the active quest's current stage and first active task to a marker and
 * returns the marker's position. Vector3.zero means there is no usable target.
 */
using UnityEngine;
using K;

namespace PM2.Quest
{
    public class PM2QuestWaypointsManager : PM2EntityBehavior
    {
        protected static PM2QuestWaypointsManager _sInstance;
        protected string _CurrentScene = string.Empty;

        /// <summary>
        /// Found lazily: the first call searches the scene with FindObjectOfType, and later calls
        /// reuse the cached result.
        /// </summary>
        public static PM2QuestWaypointsManager Get()
        {
            if (_sInstance == null)
            {
                _sInstance = GameObject.FindObjectOfType<PM2QuestWaypointsManager>();
            }

            return _sInstance;
        }

        protected override void EntityStart()
        {
            base.EntityStart();

            PM2QuestSystem qm = PM2SceneLogicMain.Get(true).GetQuestManager();
            _CurrentScene = PM2GameController.Get().GetCurrentSceneName();

            foreach (Transform t in transform)
            {
                GameObject go = t.gameObject;
                string questID = go.name;
                foreach (Transform t2 in go.transform)
                {
                    GameObject go2 = t2.gameObject;
                    string sceneID = go2.name;

                    if (_CurrentScene.ToLower() == sceneID.ToLower())
                        go2.SetActive(true);
                    else
                        go2.SetActive(false);

                    // Markers are checked in every scene group, including disabled ones. A name
                    // without a dot passes a null task ID, so only the quest and stage are
                    // checked.
                    foreach (Transform t3 in go2.transform)
                    {
                        string[] parts = t3.gameObject.name.Split('.');
                        if (!qm.HasQuestStageTask(questID, parts[0], parts.Length >= 2 ? parts[1] : null))
                            K.Log.Error("PM2QuestMarker references invalid quest: " + questID + "." + t3.gameObject.name );
                    }
                }
            }
        }

        protected override void EntityUpdate()
        {
            base.EntityUpdate();
        }

        public Vector3 GetActiveQuestTarget()
        {
            if (!PM2SceneLogicMain.Get(true).GetQuestManager())
                return Vector3.zero;

            CQuest q = PM2SceneLogicMain.Get(true).GetQuestManager().GetActiveQuest();
            if (q == null)
                return Vector3.zero;

            CStage s = q.GetCurrentStage();
            if (s == null)
            {
                K.Log.Error("PM2QuestWaypointsManager ERROR: Trying to get Active Quest target waypoint but qust has no stage [" + q._ID + "]");
                return Vector3.zero;
            }

            CTask t = s.GetFirstActiveTask();
            if (t == null)
            {
                K.Log.Error("PM2QuestWaypointsManager ERROR: Trying to get Active Quest target waypoint but quest stage has no active tasks [" + q._ID + "." + s._ID + "]");
                return Vector3.zero;
            }

            // Matches the 'quest.stage.task' form that GetQuestMarkerGO splits on dots.
            string questMarkerID = q._ID + "." + s._ID + "." + t._ID;
            string sceneID = string.Empty;
            GameObject go = GetQuestMarkerGO(questMarkerID, out sceneID );

            if (go == null)
            {
                K.Log.ErrorOnce("PM2QuestWaypointsManager ERROR: Failed to find quest marker for [" + questMarkerID + "]");
                return Vector3.zero;
            }

            // A marker under another scene's group gives zero, the same as having no target.
            if (sceneID.ToLower() != _CurrentScene.ToLower())
            {
                // Quest marker is on a different map, return 0s
                return Vector3.zero;
            }

            return go.transform.position;
        }

        /// <summary>
        /// inID needs at least a quest part and a stage part separated by a dot. With a task part,
        /// a marker must match both stage and task, so stage-only markers are skipped. With only a
        /// stage part, the first marker for that stage in any scene group matches. All comparisons
        /// ignore case. When a marker is found, oSceneID holds the lowercased name of the scene
        /// group it sits under.
        /// </summary>
        public GameObject GetQuestMarkerGO(string inID, out string oSceneID)
        {
            oSceneID = string.Empty;
            inID = inID.ToLower();

            string[] parts = inID.Split('.');

            foreach (Transform t in transform)
            {
                GameObject go = t.gameObject;
                string questID = go.name;

                if (parts[0].ToLower() != questID.ToLower())
                    continue;

                foreach (Transform t2 in go.transform)
                {
                    GameObject go2 = t2.gameObject;
                    string sceneID = go2.name;
                    oSceneID = sceneID.ToLower();

                    foreach (Transform t3 in go2.transform)
                    {
                        string[] parts2 = t3.gameObject.name.Split('.');
                        if (parts[1].ToLower() == parts2[0].ToLower())
                        {
                            if (parts.Length > 2)
                            {
                                if (parts2.Length <= 1)
                                    continue;
                                if (parts2[1].ToLower() != parts[2].ToLower() )
                                    continue;
                            }

                            return t3.gameObject;
                        }
                    }
                }
            }

            return null;
        }
    }
}
