/*
 * Serializes path requests. RequestPath queues a request on the single static instance and starts
 * it if nothing is running. Pathfinding reports back through FinishedProcessingPath, which invokes
 * the stored callback and starts the next queued request in FIFO order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EllaLor;

namespace Pathfinding
{
    public class PathRequestManager : MonoBehaviour
    {

        struct PathRequest
        {
            public UnitThinker unitThinker;
            /// <summary>
            /// RequestPath stores the unit's instance ID string here.
            /// </summary>
            public string test;
            public MapNode pathStart;
            public MapNode pathEnd;
            public System.Action<UnitThinker, MapNode[], bool> callback;
            public bool isFloating;

            public PathRequest(UnitThinker _unitThinker, string _test, MapNode _start, MapNode _end, System.Action<UnitThinker, MapNode[], bool> _callback, bool _isFloating)
            {
                unitThinker = _unitThinker;
                test = _test;
                pathStart = _start;
                pathEnd = _end;
                callback = _callback;
                isFloating = _isFloating;
            }
        }

        PathRequest currentPathRequest;
        static PathRequestManager instance;
        Pathfinding pathfinding;
        Queue<PathRequest> pathRequestQueue = new Queue<PathRequest>();

        /// <summary>
        /// Static busy flag, true from dequeue until FinishedProcessingPath, so at most one search
        /// runs at a time.
        /// </summary>
        static bool isProcessingPath;

        void Awake()
        {
            // Every static method goes through this instance, so this component must have run
            // Awake before any request is made.
            instance = this;
            pathfinding = GetComponent<Pathfinding>();
        }

        public static int GetPathRequestQueueCount()
        {
            return instance.pathRequestQueue.Count;
        }

        public static void RequestPath(UnitThinker unitThinker, MapNode pathStart, MapNode pathEnd, System.Action<UnitThinker, MapNode[], bool> callback, bool isFloating)
        {
            PathRequest newRequest = new PathRequest(unitThinker, unitThinker.GetInstanceID().ToString(), pathStart, pathEnd, callback, isFloating);
            instance.pathRequestQueue.Enqueue(newRequest);
            instance.TryProcessNext();
        }

        public static void ClearPathRequestQueue()
        {
            instance.pathRequestQueue.Clear();
            // Also clears the busy flag, so the next RequestPath starts a search at once instead
            // of waiting for a callback.
            isProcessingPath = false;
        }

        void TryProcessNext()
        {
            if (!isProcessingPath && pathRequestQueue.Count > 0)
            {
                currentPathRequest = pathRequestQueue.Dequeue();
                isProcessingPath = true;
                pathfinding.StartFindPath(currentPathRequest.unitThinker, currentPathRequest.pathStart, currentPathRequest.pathEnd, currentPathRequest.isFloating);
            }
        }

        public void FinishedProcessingPath(UnitThinker unitThinker, MapNode[] path, bool success)
        {
            // The callback runs while the flag is still set. Any request it makes is therefore
            // queued, then picked up by the TryProcessNext below.
            currentPathRequest.callback(unitThinker, path, success);
            isProcessingPath = false;
            TryProcessNext();
        }



    }
}
