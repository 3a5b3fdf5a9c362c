using MelonLoader;
using Steamworks;
using UnityEngine;
using UnityEngine.AI;

namespace MimesisMap
{
    /// <summary>One actor for the minimap: position, facing, and whether it's inside the building.</summary>
    internal struct ActorDot
    {
        public Vector3 Pos;
        public float Yaw;
        /// <summary>
        /// In a default ActorDot, Name is null.
        /// </summary>
        public string Name;
        public bool Indoor;
    }
}
