/*
 * Drives a door that either swings about a chosen local axis or slides along it, moving a little
 * each frame toward a stored open or closed pose. EntityStart records the starting local pose as
 * the closed pose and derives the open rotation and position from it. EntityUpdate then moves
 * toward whichever pose _IsOpen selects and fires any pending timed reclose. Interacting closes an
 * open door, or tries to open a closed one: a locked door is first unlocked with a matching key
 * from the interactor's inventory, and otherwise plays a locked sound and notification.
 */
using UnityEngine;
using PM2.Audio;
using PM2.Inventory;

namespace PM2.Interactable
{
    public class PM2InteractableDoorLogic : PM2InteractableBase
    {
        public enum EDoorType
        {
            SwingForward,
            SwingBothways,
            Slide
        }
        public enum EDoorRotAxis
        {
            LocalX,
            LocalY,
            LocalZ
        }

        /// <summary>
        /// Both swing types rotate and Slide translates in EntityUpdate; SwingBothways also
        /// recomputes its open direction on each interaction.
        /// </summary>
        public EDoorType _DoorType;

        /// <summary>
        /// The same axis serves as the hinge for swinging doors and as the travel direction for
        /// sliding doors.
        /// </summary>
        public EDoorRotAxis _RotationAxis = EDoorRotAxis.LocalY;
        public bool _ReverseSwingDir;
        /// <summary>
        /// Degrees per second passed to Quaternion.RotateTowards; the open angle itself is fixed at
        /// 90 degrees.
        /// </summary>
        public float _AngularSpeed = 90;

        /// <summary>
        /// Fraction of the BoxCollider size along the rotation axis that a sliding door travels;
        /// with 0.9 and a size of 2 on that axis the door moves 1.8 units.
        /// </summary>
        public float _SlideAmount = 0.9f;
        /// <summary>
        /// Units per second passed to Vector3.MoveTowards for sliding doors.
        /// </summary>
        public float _SlideSpeed = 1f;

        [SerializeThis] public bool _IsLocked;

        /// <summary>
        /// Key identifier looked up in the interactor's inventory; when empty, no key opens the
        /// door.
        /// </summary>
        public string _KeyID = string.Empty;

        /// <summary>
        /// Only read by the editor gizmo in this class.
        /// </summary>
        public string _PicklockID = string.Empty;

        [SerializeThis] public bool _IsOpen;
        /// <summary>
        /// When false, Close does nothing, so an opened door stays open, including when an auto
        /// reclose fires.
        /// </summary>
        public bool _CanBeReclosed = true;


        [Header("SFX")] public AudioClip _SfxOpen;
        public AudioClip _SfxClose;
        public AudioClip _SfxLocked;

        [Header("Notifications")] public string _LockedMsg = "this_door_is_locked";
        public string _UnlockedMsg = "door_unlocked_with_key";
        public string _CantBePicklockedMsg = "door_cant_be_picklocked";
        public string _WrongPicklockMsg = "door_unlock_wrong_tool";


        protected Quaternion _OpenRot;
        protected Quaternion _ClosedRot;
        protected Vector3 _OpenPos;
        protected Vector3 _ClosedPos;
        protected float _SlideColliderWidth;

        /// <summary>
        /// Game time at which EntityUpdate closes the door; zero or below means no reclose is
        /// pending.
        /// </summary>
        protected float _AutoRecloseTime = -1;

        /// <summary>
        /// Maps the axis enum to a local unit vector; any other value falls back to X.
        /// </summary>
        protected Vector3 GetRotAxis()
        {
            if (_RotationAxis == EDoorRotAxis.LocalY)
                return new Vector3(0, 1, 0);
            else if(_RotationAxis == EDoorRotAxis.LocalX)
                return new Vector3(1, 0, 0);
            else if (_RotationAxis == EDoorRotAxis.LocalZ)
                return new Vector3(0, 0, 1);
            else
                return new Vector3 (1, 0, 0);
        }

        protected override void EntityStart()
        {
            // During deserialization the base start and the pose capture are skipped and an error
            // is logged instead.
            if (LevelSerializer.IsDeserializing)
            {
                K.Log.Error("Door starting when deserializing");
                return;
            }

            base.EntityStart();

            // The local pose at start becomes the closed pose, and both open poses are derived
            // from it.
            _ClosedRot = transform.localRotation;
            _ClosedPos = transform.localPosition;

            BoxCollider myBC = GetComponent<BoxCollider>();
            // Without a BoxCollider, _SlideColliderWidth stays 0, so _OpenPos equals _ClosedPos
            // and a sliding door does not move.
            if (myBC)
            {
                switch (_RotationAxis)
                {
                    case EDoorRotAxis.LocalX:
                        _SlideColliderWidth = myBC.size.x;
                        break;
                    case EDoorRotAxis.LocalY:
                        _SlideColliderWidth = myBC.size.y;
                        break;
                    case EDoorRotAxis.LocalZ:
                        _SlideColliderWidth = myBC.size.z;
                        break;
                }
            }

            // Open rotation is a 90 degree turn about the chosen axis, negative when
            // _ReverseSwingDir is set; both open poses are computed whatever the door type.
            _OpenRot = _ClosedRot * Quaternion.AngleAxis(90 * (this._ReverseSwingDir ? -1 : 1), GetRotAxis());
            // The axis is turned by the current local rotation, then scaled by the direction sign,
            // _SlideAmount and collider width; for example, LocalY with size.y 2 and amount 0.9
            // gives 1.8 units along the door's own up.
            _OpenPos = _ClosedPos + transform.localRotation * GetRotAxis() * (this._ReverseSwingDir ? -1 : 1) * _SlideAmount * _SlideColliderWidth;
        }

        protected override void EntityUpdate()
        {
            base.EntityUpdate();

            // Each frame takes a bounded step from the current pose, so toggling mid-motion
            // reverses smoothly from wherever the door is.
            if (this._DoorType == EDoorType.SwingForward || this._DoorType == EDoorType.SwingBothways)
            {
                if (IsOpen())
                {
                    transform.localRotation = Quaternion.RotateTowards(transform.localRotation, _OpenRot, _AngularSpeed * Time.deltaTime);
                }
                else
                {
                    transform.localRotation = Quaternion.RotateTowards(transform.localRotation, _ClosedRot, _AngularSpeed * Time.deltaTime);
                }
            }
            else if (this._DoorType == EDoorType.Slide)
            {
                
                if (IsOpen())
                {
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, _OpenPos, _SlideSpeed * Time.deltaTime);
                }
                else
                {
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, _ClosedPos, _SlideSpeed * Time.deltaTime);
                }
            }

            // Fires once the game clock passes the stored time; the field is cleared before Close
            // so the reclose runs only once.
            if(_AutoRecloseTime > 0 && PM2SceneLogicMain.Get().GetGameTime() > _AutoRecloseTime)
            {
                _AutoRecloseTime = -1;
                Close();
            }
        }

        /// <summary>
        /// Unlocks and opens only when _KeyID is non-empty and the given inventory holds it; a null
        /// inventory returns false. The result tells the caller whether the key opened the door.
        /// </summary>
        public bool TryUnlockIfHasKey(PM2InventoryHandler inInteractorInventory)
        {
            if(!string.IsNullOrEmpty(_KeyID) && inInteractorInventory && inInteractorInventory.HasKey(_KeyID))
            {
                _IsLocked = false;
                Open();
                if (!string.IsNullOrEmpty(_UnlockedMsg))
                {
                    var notiMsg = K.Lang.GetStr("Notification", _UnlockedMsg);
                    PM2SceneLogicMain.Get().SendPlayerNotification(notiMsg);
                }
                return true;
            }

            return false;
        }

        public override bool HandleInteractedWith(GameObject inInteractor, PM2InvItemBase inTool)
        {
            if (IsOpen())
            {
                Close();
            }
            else
            {
                // A config cheat clears the lock before the lock check below.
                if(_IsLocked && K.Globals.sCfg.GetBool("CHEATS.AutoUnlockDoor", false))
                {
                    _IsLocked = false;
                    K.Log.Msg("CHEAT: AutoUnlockDoor " + name);
                }

                // The dot product of the interactor-to-door direction with the door's forward
                // tells which side the interactor stands on; each side gets the opposite 90 degree
                // turn, further flipped by _ReverseSwingDir.
                if (_DoorType == EDoorType.SwingBothways && inInteractor)
                {
                    Vector3 direction = this.gameObject.transform.position - inInteractor.transform.position;
                    float door_interactor_angle = Vector3.Dot(direction.normalized, this.gameObject.transform.forward);

                    _OpenRot = _ClosedRot *
                            Quaternion.AngleAxis(90 * (door_interactor_angle > 0 ? -1 : 1) * (this._ReverseSwingDir ? -1 : 1), GetRotAxis());
                }

                // A locked door without a matching key stays closed and gets the locked sound and
                // message.
                if (_IsLocked)
                {
                    PM2InventoryHandler interactorInventory = inInteractor ? inInteractor.GetComponent<PM2InventoryHandler>() : null;

                    if (!TryUnlockIfHasKey(interactorInventory))
                    {
                        EntityPlaySFX(_SfxLocked);

                        if (!string.IsNullOrEmpty(_LockedMsg))
                        {
                            var notiMsg = K.Lang.GetStr("Notification", _LockedMsg);
                            PM2SceneLogicMain.Get().SendPlayerNotification(notiMsg);
                        }
                    }
                }
                else
                {
                    Open();
                }
            }

            // Always reports the interaction as handled, even when the door stayed locked.
            return true;
        }

        public bool IsOpen()
        {
            return _IsOpen;
        }

        /// <summary>
        /// The guard keeps repeated calls from replaying the open sound; opening also cancels a
        /// pending auto reclose.
        /// </summary>
        public void Open()
        {
            if (!IsOpen())
            {
                _IsOpen = true;
                _AutoRecloseTime = -1;
                EntityPlaySFX(_SfxOpen);
            }
        }

        /// <summary>
        /// An already closed door, or one that can't be reclosed, is left unchanged with no sound.
        /// </summary>
        public void Close()
        {
            if (IsOpen() && this._CanBeReclosed)
            {
                _IsOpen = false;
                _AutoRecloseTime = -1;
                EntityPlaySFX(_SfxClose);
            }
        }

        public bool IsLocked()
        {
            return _IsLocked;
        }

        public void Lock()
        {
            _IsLocked = true;
        }

        public void Unlock()
        {
            _IsLocked = false;
        }

        public void OpenAndUnlock()
        {
            Unlock();
            Open();
        }

        /// <summary>
        /// Schedules Close for inTime game seconds from now; any Open or Close that changes state
        /// before then clears the schedule.
        /// </summary>
        public void AutoRecloseAfter(float inTime)
        {
            _AutoRecloseTime = PM2SceneLogicMain.Get().GetGameTime() + inTime;
        }

        /// <summary>
        /// Editor icons stack above the collider's top: lock, key, then a no-picklock marker, each
        /// shifted 0.4 units along the door's local right.
        /// </summary>
        void OnDrawGizmos()
        {
            Vector3 debugIconPos = collider.bounds.center + Vector3.up * collider.bounds.extents.y * 1.5f;

            Vector3 debugIconStep = transform.localToWorldMatrix.MultiplyVector(Vector3.right * 0.75f);
            debugIconStep.Normalize();
            debugIconStep *= 0.4f;

            if (_IsLocked)
            {
                Gizmos.DrawIcon(debugIconPos, "lock.png", true);
                debugIconPos += debugIconStep;
            }

            // A key ID of "none", in any letter case, counts as no key.
            if (!string.IsNullOrEmpty(_KeyID) && _KeyID.ToLower() != "none")
            {
                Gizmos.DrawIcon(debugIconPos, "key.png", true);
                debugIconPos += debugIconStep;
            }

            if (!string.IsNullOrEmpty(_PicklockID) && _PicklockID.ToLower() == "none")
            {
                Gizmos.DrawIcon(debugIconPos, "picklock_not.png", true);
                debugIconPos += debugIconStep;
            }
        }
    }

}
