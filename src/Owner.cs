/*
 * Holds an owner's team id, network actor number and transform, all fixed at construction; NPCs
 * read their team from here.
 */
using UnityEngine;
using Photon.Pun;

namespace Solrovik
{
    public sealed class Owner
    {
        public int OwnerTeamId
        {
            get => _ownerTeamId;
        }
        public int OwnerActorNumber
        {
            get => _ownerActorNumber;
        }
        public Transform OwnerTransform
        {
            get => _ownerTransform;
        }

        private int _ownerTeamId = 0;
        private int _ownerActorNumber = 0;
        private Transform _ownerTransform = null;

        /// <summary>
        /// Values are set only here, since the class exposes no setters.
        /// </summary>
        public Owner(int teamId, int actorNumber, Transform transform)
        {
            _ownerTeamId = teamId;
            _ownerActorNumber = actorNumber;
            _ownerTransform = transform;
        }
    }
}
