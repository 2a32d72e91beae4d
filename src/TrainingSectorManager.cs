/*
 * Becomes SectorManager.instance only if none exists yet, then starts the sector status update
 * with interval 1 and finds the viewer's sector from DynamicWorldCenter.
 */
using TelraRio.GlobalComponent;
using UnityEngine;

public class TrainingSectorManager : SectorManager
{
    protected override void Awake()
    {
        if (SectorManager.instance == null)
        {
            SectorManager.instance = this;
            sectorUpdateProc = new SlowUpdateProc(SectorStatusUpdate, 1f);
            viewerSector = GetSector(DynamicWorldCenter);
        }
    }
}
