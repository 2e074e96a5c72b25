/*
 * Equipment whose dial turns toward the active quest target while equipped. It changes only yaw,
 * and it spins freely when there is no waypoint manager or no target. Equipping also shows the
 * active quest's first task title as a notification.
 */
using System;
using PM2.Inventory;
using PM2.Quest;

namespace Teldelin {
public class KarInvItemQuestGyro : PM2InvItemEquipment {
    [UnityEngine.Header( "Gyro" )]
    public UnityEngine.GameObject _Dial = null;
    private UnityEngine.Vector3 _BaseRot;
    public float _NoTargetSpinSpeed = 720f;

    #region Overrides

    protected override void Start() {
        base.Start();
        // The dial's starting rotation is kept, so pointing adds yaw on top of it and does not
        // overwrite its tilt.
        _BaseRot = _Dial.transform.localRotation.eulerAngles;
    }

    protected override void Update() {
        base.Update(); // Keep me!

        if( _Inventory == null || !IsEquipped() ) {
            return;
        }

        if( PM2.Quest.PM2QuestWaypointsManager.Get() == null ) {
            Spin();
            return;
        }
        
        var target = PM2QuestWaypointsManager.Get().GetActiveQuestTarget();
        // A zero vector is treated as no target, so a target exactly at the world origin also
        // makes the dial spin.
        if ( target != UnityEngine.Vector3.zero) {
            SetTarget( target );
        } else {
            Spin();
        }
    }

    public override void HandleEquipped() {
        base.HandleEquipped(); // Keep me!

        if( PM2.PM2SceneLogicMain.Get().GetQuestManager() == null )
            return;
    
        var activeQuest = PM2.PM2SceneLogicMain.Get().GetQuestManager().GetActiveQuest();
        if( activeQuest != null ) {
            PM2.PM2SceneLogicMain.Get().SendPlayerNotification( activeQuest.GetFirstTaskTitle() );
        }
    }

    #endregion

    #region Logic

    protected void SetTarget( UnityEngine.Vector3 inTarget ) {
        // The target is moved into the gyro's local space, so its direction is measured relative
        // to how the gyro is held; only the yaw of that direction is then used.
        var directionToTarget = gameObject.transform.worldToLocalMatrix.MultiplyPoint( inTarget );
        directionToTarget.Normalize();
        UnityEngine.Quaternion newQuaternion = new UnityEngine.Quaternion();
        var forLookRot = UnityEngine.Quaternion.LookRotation( directionToTarget );
        newQuaternion.eulerAngles = _BaseRot 
            + new UnityEngine.Vector3( 0, forLookRot.eulerAngles.y, 0 );
        _Dial.transform.localRotation = newQuaternion;
    }

    protected void Spin() {
        var currentRot = _Dial.transform.localRotation;
        UnityEngine.Vector3 newEuler = currentRot.eulerAngles;
        newEuler.y = currentRot.eulerAngles.y
            + _NoTargetSpinSpeed * PM2.PM2SceneLogicMain.Get().GetGameTimeDelta();
        currentRot.eulerAngles = newEuler;
        _Dial.transform.localRotation = currentRot;
    }

    #endregion
}

}
