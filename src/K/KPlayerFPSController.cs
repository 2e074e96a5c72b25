/*
 * Drives a first-person body through a CharacterController. Awake saves the capsule's starting
 * size, reads tuning values from the global config and can lock the cursor. Update handles the
 * cursor lock and, while controls are enabled, crouch input, which resizes the capsule and passes
 * the crouch flag to the view controller. FixedUpdate turns the movement axes into the shared
 * moveDirection velocity. In noclip it flies freely; otherwise it applies walking, running,
 * sliding, jumping, air control and gravity, then moves the controller. The grounded flag saved at
 * the end of one FixedUpdate picks the branch taken by the next.
 */
using UnityEngine;

////////////////////////////////////////
namespace K		{
////////////////////////////////////////

[RequireComponent(typeof(CharacterController))]
public class KPlayerFPSController : MonoBehaviour
{
	//---- input related: noclip & control
	public bool		_IsNoclipping;
	/// <summary>
	/// When false, FixedUpdate ignores the movement axes and Jump, and Update skips crouch
	/// handling.
	/// </summary>
	protected bool	_IsControlEnabled = true;


	//---- movement speed
	public float 	walkSpeed = 6.0f;
	public float 	runSpeed = 10.0f;
	/// <summary>
	/// Updated on grounded steps only, so it keeps its last value while airborne.
	/// </summary>
	protected bool	_IsRunning;
	public float	crouchSpeedMul = 0.3f;
	public float 	noClipSpeed = 10.0f;

	/// <summary>
	/// When both axes are nonzero, each is scaled by 0.7071, so full diagonal input gives length 1
	/// instead of about 1.414.
	/// </summary>
	private bool limitDiagonalSpeed = true;
  	public bool enableRunning = true;

	public bool _ShouldLockMouse = true;

	//---- jump & falling physics
	public float 	jumpSpeed = 4.0f;
  	public float 	gravity = 10.0f;
  	
  	/// <summary>
  	/// A landing more than this far below fallStartLevel calls FallingDamageAlert with the drop.
  	/// </summary>
  	private float 	fallingDamageThreshold = 10.0f;
  	public float 	slideSpeed = 5.0f;
	public bool 	slideWhenOverSlopeLimit;
	public bool 	slideOnTaggedObjects;
	public bool 	airControl = true;
	public float 	antiBumpFactor = .75f;
	/// <summary>
	/// Grounded steps without Jump held that must pass after a jump before the next jump. With 1,
	/// releasing Jump for one grounded step is enough.
	/// </summary>
	public int 		antiBunnyHopFactor = 1;

  	/// <summary>
  	/// Velocity in units per second. On grounded steps FixedUpdate rebuilds it, but while airborne
  	/// y carries over and keeps gaining gravity. SetVelocity writes it directly.
  	/// </summary>
  	private Vector3 	moveDirection = Vector3.zero;
  	private bool 	grounded = false;
  	private CharacterController _myCharacterController;
  	private Transform myTransform;
  	private float speed;
  	private RaycastHit hit;
  	private float fallStartLevel;
  	private bool falling;
  	/// <summary>
  	/// Slope angle in degrees just under the controller's slopeLimit. For example, 45 gives 44.9,
  	/// so a 50° surface counts as sliding.
  	/// </summary>
  	private float slideLimit;
  	/// <summary>
  	/// Half the height plus the radius, e.g. height 2 and radius 0.5 give a 1.5 probe.
  	/// </summary>
  	private float rayDistance;
  	private Vector3 contactPoint;
  	/// <summary>
  	/// False after a slide step, which turns off air control until a normal grounded step runs.
  	/// </summary>
  	private bool playerControl = false;
  	/// <summary>
  	/// Starts at antiBunnyHopFactor so the first jump is allowed at once.
  	/// </summary>
  	private int jumpTimer;



	//---- crouch
	public bool _CrouchIsEnabled = true;
	protected bool _IsCrouching;	//see the comment for _IsCamCrouching
	/// <summary>
	/// Crouched height as a fraction of the original, e.g. 2 × 0.45 = 0.9.
	/// </summary>
	public float _CrouchHeightRatio = 0.45f;
	
	/// <summary>
	/// Captured before any crouch; UpdateCrouching rebuilds the capsule from these values.
	/// </summary>
	protected float _OriginalColliderHeight;
	protected Vector3 _OriginalColliderCenter;
	protected float _OriginalColliderRadius;
	public float OriginalColliderRadius	{get{return _OriginalColliderRadius;}}
	
	
	protected KPlayerFPSViewController _myFPSViewController;







	// --------------------------------
	// --------------------------------
	void Awake()
	{
		_myCharacterController = GetComponent<CharacterController>();
		if (_myCharacterController)
		{
			_OriginalColliderHeight = _myCharacterController.height;
			_OriginalColliderCenter = _myCharacterController.center;
			_OriginalColliderRadius = _myCharacterController.radius;
		}
		
		
		// Optional component. Look queries return zero vectors or an empty ray without it.
		_myFPSViewController = GetComponent<KPlayerFPSViewController>();

		myTransform = transform;
		speed = walkSpeed;

		rayDistance = _myCharacterController.height * .5f + _myCharacterController.radius;
		slideLimit = _myCharacterController.slopeLimit - .1f;
		jumpTimer = antiBunnyHopFactor;
				
		// Each config read passes the current field value as its default.
		RestoreFromCfg();

		if( _ShouldLockMouse )		{		this.LockMouse(true);		}
	}
	
	public void RestoreFromCfg()
	{
		_CrouchHeightRatio = Globals.sCfg.GetFloat("INPUT.CrouchHeightRatio",_CrouchHeightRatio);
	
	
		walkSpeed = Globals.sCfg.GetFloat("INPUT.WalkSpeed", walkSpeed);
		runSpeed = Globals.sCfg.GetFloat("INPUT.RunSpeed", runSpeed);
		noClipSpeed = Globals.sCfg.GetFloat("INPUT.NoclipSpeed", noClipSpeed);
			
		gravity = Globals.sCfg.GetFloat("GAME.Gravity", gravity);
		jumpSpeed = Globals.sCfg.GetFloat("INPUT.JumpSpeed", jumpSpeed);
		slideWhenOverSlopeLimit = Globals.sCfg.GetBool("INPUT.EnableSliding", slideWhenOverSlopeLimit);
		slideSpeed = Globals.sCfg.GetFloat("INPUT.SlideSpeed", slideSpeed);
		airControl = Globals.sCfg.GetBool("INPUT.EnableAirControl", airControl);	
		antiBumpFactor = Globals.sCfg.GetFloat("INPUT.AntiBumpFactor", antiBumpFactor);
		antiBunnyHopFactor = Globals.sCfg.GetInt("INPUT.AntiBunnyHopFactor", antiBunnyHopFactor);	
	}
	
	
	public void EnableFPSControls(bool inEnable, bool inViewEnable)
	{
		_IsControlEnabled = inEnable;
		if (_myFPSViewController)	{_myFPSViewController.EnableFPSControls(inViewEnable);}
	}
	
	public Vector3 GetVelocity()	{	return moveDirection;	}
	public void SetVelocity(Vector3 inVelocity)	{	moveDirection = inVelocity;	}
	public Vector3 GetVelocityXZ()	{ return new Vector3(moveDirection.x, 0, moveDirection.z);}
	public bool GetIsRunning()	{	return _IsRunning;	}
	
	public bool GetIsCrouching()	{return _IsCrouching;	}
	public void SetIsCrouching(bool inIsIt)	{_IsCrouching = inIsIt; }
	
	/// <summary>
	/// An exact zero test; airborne without air control, the last horizontal velocity persists.
	/// </summary>
	public bool GetIsMovingXZ()	{	return !(moveDirection.x == 0 && moveDirection.z == 0); }
	
	public bool GetIsGrounded()	{	return grounded;	}
	public Ray GetLookRay()
	{
		if (_myFPSViewController == null)	{return new Ray();		}
		return new Ray(_myFPSViewController.GetCamera().transform.position, _myFPSViewController.GetCamera().transform.forward);
	}
	
	
	public Vector3 GetLookDir()
	{
		if (_myFPSViewController == null)	{return Vector3.zero;		}
		
		return _myFPSViewController.GetCamera().transform.forward;
	}
	
	public Vector3 GetLookDirRight()
	{
		if (_myFPSViewController == null)	{return Vector3.zero;		}
		
		return _myFPSViewController.GetCamera().transform.right;
	}
	
	
	public void LockMouse(bool inShouldLock)
	{
		Screen.lockCursor = inShouldLock;
	}



	// --------------------------------
	// --------------------------------
	void Update()
	{
		if(_ShouldLockMouse)
		{
			// A click re-locks the cursor only while timeScale is above zero.
			if( Input.GetMouseButtonDown(0) && Time.timeScale > 0 ) {		this.LockMouse(true);		}
			if(cInput.GetButtonUp("Escape")){		this.LockMouse(!Screen.lockCursor);				}
		}
		if( _IsControlEnabled )			{			UpdateCrouching();		}
	}


	// --------------------------------
	// --------------------------------
	void FixedUpdate()
	{
		float inputX = 0;
		float inputY = 0;	
		if ( _IsControlEnabled )
		{
			inputX = cInput.GetAxis("MoveHorizontal");
			inputY = -1 * cInput.GetAxis("MoveVertical");
		}
		
		float speedmul = (inputX != 0 && inputY != 0 && limitDiagonalSpeed) ? 0.7071f /* (sqrt(2) / 2) */: 1f;

	
		if (_IsNoclipping)
		{
			//always use this speed
			float spmul = noClipSpeed;
			// Sprint triples noclip speed, e.g. 10 becomes 30.
			if (cInput.GetButton("Sprint"))
				spmul *= 3;
			
			// Uses the camera's full forward, so looking upward while moving forward climbs.
			moveDirection = GetLookDir() * inputY * spmul * speedmul;
			moveDirection += GetLookDirRight() * inputX * spmul * speedmul;

			// Jump/crouch on noclip
			if (cInput.GetButton("Jump"))	{moveDirection += Vector3.up * spmul;}
			else if (cInput.GetButton("Crouch"))	{moveDirection -= Vector3.up * spmul;}
		
			// Moves the transform directly, so the CharacterController's collision is skipped and
			// no gravity is applied.
			gameObject.transform.position += moveDirection * Time.deltaTime;
			grounded = false;
			
			
			return;
		}
		
		
		// grounded holds the Move result from the previous step.
		if (grounded) 
		{

			bool sliding = false;
			
			//check whether we are sliding
			if (Physics.Raycast(myTransform.position, -Vector3.up, out hit, rayDistance))
			{
				if (Vector3.Angle(hit.normal, Vector3.up) > slideLimit)
					sliding = true;
				
			}

			else
			{
				// Without a hit below, a ray is cast from one unit above the last contact point
				// stored by OnControllerColliderHit.
				Physics.Raycast(contactPoint + Vector3.up, -Vector3.up, out hit);
				if (Vector3.Angle(hit.normal, Vector3.up) > slideLimit)
					sliding = true;
			}

			if (falling) 
			{
				falling = false;
				// With threshold 10, falling from y 30 to y 19 is below 20, so the alert gets 11.
				if (myTransform.position.y < fallStartLevel - fallingDamageThreshold)
					FallingDamageAlert(fallStartLevel - myTransform.position.y);
			}
			
			
			// Running also needs the config switch, which is read on each grounded step.
			if (enableRunning && Globals.sCfg.GetBool("INPUT.EnableRunning",true) && cInput.GetButton("Sprint"))
			{
				speed = runSpeed;
				_IsRunning = true;
			}
			else
			{
				speed =  walkSpeed;
				_IsRunning = false;
			}
			
			if (_IsCrouching)				speed *= crouchSpeedMul;
			
			// hit here comes from whichever raycast ran above, and has no collider when that one missed.
			if ( (sliding && slideWhenOverSlopeLimit) || (slideOnTaggedObjects && hit.collider != null && hit.collider.tag == "Slide") )
			{
				Vector3 hitNormal = hit.normal;
				// Flipping the normal's y and orthonormalizing gives the downhill direction. For
				// normal (0.5, 0.866, 0): start with (0.5, −0.866, 0), the dot with the normal is
				// −0.5, and the result normalizes to (0.866, −0.5, 0).
				moveDirection = new Vector3(hitNormal.x, -hitNormal.y, hitNormal.z);
				Vector3.OrthoNormalize (ref hitNormal, ref moveDirection);
				// Slide speed replaces the walk or run speed, and input is ignored.
				moveDirection *= slideSpeed;
				
				playerControl = false;
			} 
			else
			{
				// y is a constant downward push scaled by speed, e.g. walking gives 6 × 0.75 =
				// 4.5.
				moveDirection = new  Vector3(inputX * speedmul, -antiBumpFactor, inputY * speedmul);
				moveDirection = myTransform.TransformDirection(moveDirection) * speed;
				playerControl = true;
			}

			if (_IsControlEnabled && cInput.GetButton("Jump")) 
			{
				if (jumpTimer >= antiBunnyHopFactor)
				{
					//can't jump while crouching, need to change to no-crouch state first
					if (!_IsCrouching || CanUncrouch())
					{
						// Overwrites the downward push, and gravity is still subtracted later in
						// the same step.
						moveDirection.y = jumpSpeed;
						jumpTimer = 0;
					}
				}
			}
			
			else
				jumpTimer++;
		} 
		
		
		else 
		{
			if (!falling) 
			{
				falling = true;
				// Recorded only on the first airborne step.
				fallStartLevel = myTransform.position.y;
			}

			if (airControl && playerControl) 
			{
				moveDirection.x = inputX * speed * speedmul;
				moveDirection.z = inputY * speed * speedmul;
				// y is rotated too, but it stays unchanged while the transform only turns about
				// the vertical axis.
				moveDirection = myTransform.TransformDirection(moveDirection);
			}
		}
		
		moveDirection.y -=  gravity * Time.deltaTime;
		
		// Move takes a displacement. Only a Below collision counts as grounded.
		grounded = ((_myCharacterController.Move(moveDirection * Time.deltaTime) & CollisionFlags.Below) != 0);
	} // FixedUpdate



	// Store point that we're in contact with for use in FixedUpdate if needed
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		contactPoint = hit.point;
	}
	
	
	
   	void FallingDamageAlert(float fallDistance)
   	{
	}


	// --------------------------------
	//
	// --------------------------------
	void UpdateCrouching()
	{
		if ( _CrouchIsEnabled == false)
			return;
		
		// A blocked stand-up on release leaves the player crouched until the next release or
		// toggle.
		if ( cInput.GetButtonUp("Crouch") ) //modifier switch
		{
			if (_IsCrouching)
				if (CanUncrouch())
					_IsCrouching = false;
		}
		else if ( cInput.GetButtonDown("Crouch") ) //modifier switch
		{
			_IsCrouching = true;
		}
		else if ( cInput.GetButtonUp("CrouchToggle") )  //check if we are toggling crouch on/off
		{
			// The toggle acts on release; standing up is checked with CanUncrouch.
			if (!_IsCrouching || CanUncrouch())
				_IsCrouching = !_IsCrouching;
		}
		
		//update cameras
		if (_myFPSViewController)
		{
			_myFPSViewController._IsCamCrouching = _IsCrouching;
		}
		

		//update collider per crouch, our controllor is a simple rounded capsule
		if (_IsCrouching == false)
		{
			// Rewritten every frame, not only when the crouch state changes.
			_myCharacterController.height = _OriginalColliderHeight;
			_myCharacterController.center = _OriginalColliderCenter;
			_myCharacterController.radius = _OriginalColliderRadius;
		}
		else
		{
			_myCharacterController.height = _OriginalColliderHeight*_CrouchHeightRatio;			
			Vector3 center = _OriginalColliderCenter;
			// e.g. height 2 and ratio 0.45: center drops by 0.55 and the height becomes 0.9, so
			// the bottom stays at center −1.
			center.y -= _OriginalColliderHeight*(1-_CrouchHeightRatio)/2;
			_myCharacterController.center = center;
			
		} //crouch/uncrouch
		
	}

	bool CanUncrouch()
	{
		float mul = Globals.sCfg.GetFloat("GAME.UncrouchCheckDistMul",1);
		
		// e.g. 2/2 × scale 1 × multiplier 1 is a 1-unit probe upward from the transform.
		float len = _OriginalColliderHeight/2 * myTransform.localScale.y * mul;
		
		Vector3 p1 = myTransform.position;
		
		return !Physics.Raycast(p1, Vector3.up, len);
	}




	//
	//casts a ray down from the player and returns the ground object it hits
	//------------------------------------------
	public GameObject GetGroundGameObject()
	{
		// Uses the grounded flag from the last FixedUpdate.
		if (GetIsGrounded() == false)
			return null;
		
		Debug.DrawLine(myTransform.position, myTransform.position + Vector3.down*1, Color.red, 1);

		RaycastHit rayHit;
		// Every layer except Player.
		int  notPlayerMask = ~(1 << LayerMask.NameToLayer("Player"));
		if (Physics.Raycast(myTransform.position, Vector3.down, out rayHit, 10, notPlayerMask))
		{
			return rayHit.collider.gameObject;
		}
		
		return null;
	}

	
}// class
////////////////////////////////////////
}
