/*
 * Decides whether a position lies near a viewer by packing each XZ position into one grid-cell
 * index and comparing the cells' columns and rows. The viewer's cell is cached and refreshed about
 * once per second of fixed time through SlowUpdateProc. It comes from the local avatar once that
 * avatar exists, else from this object's position. IsInActiveSectorForClient compares against a
 * given avatar's current cell instead, and returns false for ids with no avatar.
 */
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Splits the world into square sectors on the XZ plane. A position is active for a viewer
    /// when its sector is within ActiveSectorRadius sectors of the viewer's sector.
    /// </summary>
    public class SectorManager : MonoBehaviour
    {
        private const int GridStride = 1024;
        /// <summary>
        /// Shifting indices by half the stride keeps columns and rows nonnegative for negative
        /// coordinates, so % and / in AreNear recover them.
        /// </summary>
        private const int GridOffset = GridStride / 2;
        private const float SectorUpdateInterval = 1f;

        protected static SectorManager instance;

        public float SectorSize = 100f;
        public int ActiveSectorRadius = 1;

        protected SlowUpdateProc sectorUpdateProc;
        protected int viewerSector;

        public static SectorManager Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<SectorManager>();
                return instance;
            }
        }

        /// <summary>
        /// The local avatar's position on a client that has one, else this object's position.
        /// </summary>
        public Vector3 DynamicWorldCenter
        {
            get
            {
                var avatars = AvatarManager.Instance;
                NPlayer local;
                // IsLocal(LocalId) holds only after the local avatar has been spawned, so before
                // that the manager's own position is used.
                if (avatars && avatars.IsLocal(avatars.LocalId) && avatars.AvatarList.TryGetValue(avatars.LocalId, out local))
                    return local.AvatarGameObject.transform.position;
                return transform.position;
            }
        }

        protected virtual void Awake()
        {
            instance = this;
            sectorUpdateProc = new SlowUpdateProc(SectorStatusUpdate, SectorUpdateInterval);
            viewerSector = GetSector(DynamicWorldCenter);
        }

        private void FixedUpdate()
        {
            sectorUpdateProc.ProceedOnFixedUpdate();
        }

        protected void SectorStatusUpdate()
        {
            viewerSector = GetSector(DynamicWorldCenter);
        }

        public int GetSector(Vector3 position)
        {
            // Example with SectorSize 100 and position (-150, 0, 250): x = floor(-1.5) + 512 =
            // 510, z = floor(2.5) + 512 = 514, index = 510 + 514 * 1024 = 526846.
            int x = (int)System.Math.Floor(position.x / SectorSize) + GridOffset;
            int z = (int)System.Math.Floor(position.z / SectorSize) + GridOffset;
            return x + z * GridStride;
        }

        public bool IsInActiveSector(Vector3 position)
        {
            return AreNear(GetSector(position), viewerSector);
        }

        public bool IsInActiveSectorForClient(Vector3 position, ushort avatarId)
        {
            NPlayer avatar;
            if (!AvatarManager.Instance.AvatarList.TryGetValue(avatarId, out avatar))
                return false;
            return AreNear(GetSector(position), GetSector(avatar.AvatarGameObject.transform.position));
        }

        private bool AreNear(int sector, int otherSector)
        {
            // Column is index % 1024 and row is index / 1024; both must differ by at most the
            // radius. With radius 1 that is the 3 by 3 block around the other cell, for example
            // column 510, row 514 for 526846.
            return System.Math.Abs(sector % GridStride - otherSector % GridStride) <= ActiveSectorRadius
                && System.Math.Abs(sector / GridStride - otherSector / GridStride) <= ActiveSectorRadius;
        }
    }
}
