/*
 * Builds and poses the sprite rig for a player's bike and rider. The constructor creates one
 * PhysicsBikeSprite per BikePart value from the skin, parents them under the bike, packs their
 * textures into one atlas, and adds a number plate and a rocket effect to the frame. Each frame,
 * UpdateParticles reads the bike physics and arm solvers and stores a position, direction and
 * angle in each sprite. UpdateGraphics must come after it: it turns those stored values, plus each
 * sprite's own offset, into Unity transforms and stretches the upper arms.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerBikeNode: BikeNode
{
	/// <summary>
	/// Sprite that follows a segment between two physics points. The Update…From methods store
	/// where the segment is, and UpdateSpriteTransform later applies it, so both halves must be
	/// called, in that order, each frame.
	/// </summary>
	public class PhysicsBikeSprite: BikeSprite
	{
		/// <summary>
		/// Anchor point in the bike's local space, chosen as the segment's start, middle or end.
		/// </summary>
		public Vector2 physicsPosition;
		/// <summary>
		/// Segment vector, end minus start; it is brought to unit length before being used as a
		/// rotation basis.
		/// </summary>
		private Vector2 physicsDirection;
		/// <summary>
		/// Segment angle in radians from the x axis, as returned by Atan2.
		/// </summary>
		public float physicsRotation;
		/// <summary>
		/// Set whenever a new segment is stored, so the next sprite update normalizes the
		/// direction.
		/// </summary>
		private bool physicsDirectionDirty = true;
		
		public PhysicsBikeSprite (BikeSkinPart skinPart, int renderQueue): base (skinPart, renderQueue)
		{
			DebugSettings debug = DebugSettings.instance;
			// Unless the debug setting asks for them, the four left-side limb sprites are created
			// but deactivated, so they stay in the list and are still posed every frame.
			if (!debug.showRidersLeftSide) {
				switch (skinPart.part) {
				case BikePart.LeftHand:
				case BikePart.LeftShoulder:
				case BikePart.LeftFoot:
				case BikePart.LeftLeg:
					sprite.gameObject.SetActive (false);
					break;
				}
			}
		}

		/// <summary>
		/// Example: start (0,0) and end (2,0) give an anchor at (1,0), direction (2,0) and rotation
		/// 0.
		/// </summary>
		public void UpdatePhysicsTransformFromMiddle (Vector2 start, Vector2 end)
		{
			UpdatePhysicsTransform (start, end, (start + end) / 2);
		}

		public void UpdatePhysicsTransformFromStart (Vector2 start, Vector2 end)
		{
			UpdatePhysicsTransform (start, end, start);
		}

		public void UpdatePhysicsTransformFromEnd (Vector2 start, Vector2 end)
		{
			UpdatePhysicsTransform (start, end, end);
		}

		/// <summary>
		/// Atan2 needs no normalized vector, so the angle is taken from the raw difference;
		/// normalizing waits until the sprite update.
		/// </summary>
		protected void UpdatePhysicsTransform (Vector2 start, Vector2 end, Vector2 pos)
		{
			physicsPosition = pos;
			physicsDirection = end - start;
			physicsDirectionDirty = true;
			physicsRotation = Mathf.Atan2 (physicsDirection.y, physicsDirection.x);
		}

		/// <summary>
		/// Rotates the sprite's own offset (position) by the segment direction and adds it to the
		/// anchor, then sets a z-axis quaternion for the segment angle plus the sprite's own
		/// rotation. Example: direction (0,1) and offset (1,0) give (0,1); an angle of π/2 gives
		/// half-angle π/4, so the quaternion is (0,0,0.707,0.707), a 90° turn.
		/// </summary>
		public void UpdateSpriteTransform ()
		{
			// The offset must be rotated without being scaled, so the direction is brought to unit
			// length first.
			if (physicsDirectionDirty) {
				physicsDirection.Normalize ();
			}

			Vector2 spritePosition = new Vector2 (
				                         physicsDirection.x * position.x - physicsDirection.y * position.y,
				                         physicsDirection.y * position.x + physicsDirection.x * position.y
			                         );
			float quaternionHalfAngle = (physicsRotation + rotation) * 0.5f;
			Quaternion spriteRotation = new Quaternion (0, 0, Mathf.Sin (quaternionHalfAngle), Mathf.Cos (quaternionHalfAngle));

			spriteTransform.localPosition = physicsPosition + spritePosition;
			spriteTransform.localRotation = spriteRotation;
		}

		/// <summary>
		/// Works like UpdateSpriteTransform, except that the head animation's offset is added to
		/// the sprite offset before rotating, and its angle is added to the total angle.
		/// </summary>
		public void UpdateSpriteHeadTransform (HeadAnimation headAnimation)
		{
			if (physicsDirectionDirty) {
				physicsDirection.Normalize ();
			}

			float posX = position.x + headAnimation.position.x;
			float posY = position.y + headAnimation.position.y;
			Vector2 spritePosition = new Vector2 (
				                         physicsDirection.x * posX - physicsDirection.y * posY,
				                         physicsDirection.y * posX + physicsDirection.x * posY
			                         );
			float quaternionHalfAngle = (physicsRotation + rotation + headAnimation.rotation);
			Quaternion spriteRotation = new Quaternion (0, 0, Mathf.Sin (quaternionHalfAngle / 2), Mathf.Cos (quaternionHalfAngle / 2));

			spriteTransform.localPosition = physicsPosition + spritePosition;
			spriteTransform.localRotation = spriteRotation;
		}
	}

	public BikeSkin skin { get; private set; }

	public RiderArm leftArm { get; private set; }

	public RiderArm rightArm { get; private set; }

	/// <summary>
	/// When set, UpdateGraphics stretches the upper arms through transform scale instead of
	/// resizing the sprite and rebuilding its mesh.
	/// </summary>
	protected bool editableBikeSkins;

	/// <summary>
	/// Holds exactly one entry per BikePart value, in enum order, with null for parts the skin
	/// disables, so it can be indexed by (int)BikePart.
	/// </summary>
	public List<PhysicsBikeSprite> bikeSprites = new List<PhysicsBikeSprite> ();

	/// <summary>
	/// Needs at least one enabled part, because the first merged sprite's material is read after
	/// the loop.
	/// </summary>
	public PlayerBikeNode (PlayerBike bike, BikeSkin skin)
	{
		this.skin = skin;
		this.leftArm = new RiderArm (false);
		this.rightArm = new RiderArm (true);
		this.headAnimation = new HeadAnimation (skin.head);

		int renderQueue = 0;
        System.Array bikeParts = System.Enum.GetValues(typeof(BikePart));
        // Holds only the enabled parts' sprites, in enum order. This list feeds the atlas, so its
        // positions differ from bikeSprites whenever a part is disabled.
        List<Sprite> sprites = new List<Sprite>();

        int plateIndex = -1;
		for (int i = 0; i < bikeParts.Length; i++) {
			BikePart bikePart = (BikePart)bikeParts.GetValue (i);
			BikeSkinPart skinPart = skin.GetSkinPart (bikePart);
			if (skinPart.isEnabled) {
			    PhysicsBikeSprite bikeSprite = new PhysicsBikeSprite(skinPart, renderQueue);
				bikeSprite.spriteTransform.parent = bike.transform;

			    // The depth offset shrinks as the enum value grows: with N values, value 0 is
			    // shifted by N and value N-1 by 1, so earlier parts get the larger offset.
			    float part = System.Enum.GetValues(typeof(BikePart)).Length - (int)bikePart;
                bikeSprite.sprite.boundsOffsetZ -= part;

                bikeSprites.Add (bikeSprite);

                if (bikePart == BikePart.Bike) {
                    // Taken before the Add below, so it is the frame's index in sprites, and
                    // therefore in the atlas rects, not its enum value.
                    plateIndex = sprites.Count;
                }
				
				switch (bikePart) {
				case BikePart.FrontSuspensionCover:
				case BikePart.Bike:
				case BikePart.RearSuspension:
				case BikePart.FrontSuspension:
				case BikePart.RearWheel:
				case BikePart.FrontWheel:
					// These six bike parts are hidden when the easter egg flag is set and shown
					// otherwise.
					if (!EasterEggManager.useAracuanBike) {
						bikeSprite.sprite.gameObject.SetActive(true);
					} else {
						bikeSprite.sprite.gameObject.SetActive(false);
					}
					break;
					
				}
				
				sprites.Add (bikeSprite.sprite);
			} else {
                // A null placeholder keeps the list aligned with the enum values.
                bikeSprites.Add( null);
			}
		}


        // The atlas rects are looked up by position in sprites, which is why plateIndex was
        // counted there.
        Rect[] rects = Sprite.MergeTexturesToAtlas(sprites);
        this.spriteMaterial = sprites[0].renderer.sharedMaterial;

        // The plate is added only when the frame part is enabled. It goes in the frame's atlas
        // rect, at the skin's optional hotspot.
        if (plateIndex >= 0) {
            Vector2? hotspot = skin.skinParts[BikePart.Bike].hotspot;
            AddPlate(rects[plateIndex], skin.numberPlateText, hotspot);
        }
        sprites = null;

        // Assumes the bike frame part is enabled; a null slot here would throw.
        CreateRocket (bikeSprites[(int)BikePart.Bike].sprite.transform, BikeSkin.LoadSettingsDictionary(skin.bikeNumber, "bike"));
	}

	/// <summary>
	/// Stores this frame's physics segment in every sprite; UpdateGraphics applies them afterwards.
	/// Each part read here without a null check must be enabled in the skin.
	/// </summary>
	public void UpdateParticles (PlayerBike bike)
	{
		BikePhysics physics = bike.physics;

		PhysicsBikeSprite frameSprite = bikeSprites [(int)BikePart.Bike];
		PhysicsBikeSprite rearWheelSprite = bikeSprites [(int)BikePart.RearWheel];
		PhysicsBikeSprite frontWheelSprite = bikeSprites [(int)BikePart.FrontWheel];
		PhysicsBikeSprite rearSuspensionSprite = bikeSprites [(int)BikePart.RearSuspension];
		PhysicsBikeSprite frontSuspensionSprite = bikeSprites [(int)BikePart.FrontSuspension];
		PhysicsBikeSprite frontSuspensionCoverSprite = bikeSprites [(int)BikePart.FrontSuspensionCover];
		PhysicsBikeSprite headSprite = bikeSprites [(int)BikePart.Head];
		PhysicsBikeSprite bodySprite = bikeSprites [(int)BikePart.Body];
		PhysicsBikeSprite rightShoulderSprite = bikeSprites [(int)BikePart.RightShoulder];
		PhysicsBikeSprite rightHandSprite = bikeSprites [(int)BikePart.RightHand];
		PhysicsBikeSprite rightLegSprite = bikeSprites [(int)BikePart.RightLeg];
		PhysicsBikeSprite rightFootSprite = bikeSprites [(int)BikePart.RightFoot];
		PhysicsBikeSprite leftShoulderSprite = bikeSprites [(int)BikePart.LeftShoulder];
		PhysicsBikeSprite leftHandSprite = bikeSprites [(int)BikePart.LeftHand];
		PhysicsBikeSprite leftLegSprite = bikeSprites [(int)BikePart.LeftLeg];
		PhysicsBikeSprite leftFootSprite = bikeSprites [(int)BikePart.LeftFoot];

		// After a crash each arm is solved on its own. While riding, only the right arm is solved
		// and the left copies it, so both hands move together.
		if (bike.hasCrashed) {
			this.leftArm.UpdateArm (physics, false);
			this.rightArm.UpdateArm (physics, false);
		} else {
			this.rightArm.UpdateArm (physics, true);
			this.leftArm.Copy (this.rightArm);
		}

		// The head animation is driven by the same hip-to-shoulder segment that the head and body
		// sprites use below.
		this.headAnimation.Update (physics.GetPosition (PhysicsPart.Ass), rightArm.shoulder);

		// The frame is centered between the rear damper attachment and the fork and is oriented
		// along that line.
		frameSprite.UpdatePhysicsTransformFromMiddle (
			physics.GetPosition (PhysicsPart.RearDamperAttachment),
			physics.GetPosition (PhysicsPart.Fork));
		// Wheels anchor at their center and turn with the center-to-edge vector, so wheel spin
		// shows up as sprite rotation.
		rearWheelSprite.UpdatePhysicsTransformFromStart (
			physics.GetPosition (PhysicsPart.RearWheelCenter),
			physics.GetPosition (PhysicsPart.RearWheelEdge));
		frontWheelSprite.UpdatePhysicsTransformFromStart (
			physics.GetPosition (PhysicsPart.FrontWheelCenter),
			physics.GetPosition (PhysicsPart.FrontWheelEdge));
		rearSuspensionSprite.UpdatePhysicsTransformFromStart (
			physics.GetPosition (PhysicsPart.RearWheelCenter),
			physics.GetPosition (PhysicsPart.RearDamperAttachment));

		// Front suspension and its cover are the only bike parts here checked for null; both span
		// from the front wheel center to the handlebar.
		if (frontSuspensionSprite != null)
			frontSuspensionSprite.UpdatePhysicsTransformFromStart (
				physics.GetPosition (PhysicsPart.FrontWheelCenter),
				physics.GetPosition (PhysicsPart.HandleBar));

		if (frontSuspensionCoverSprite != null)
			frontSuspensionCoverSprite.UpdatePhysicsTransformFromStart (
				physics.GetPosition (PhysicsPart.FrontWheelCenter),
				physics.GetPosition (PhysicsPart.HandleBar));

		headSprite.UpdatePhysicsTransformFromStart (
			physics.GetPosition (PhysicsPart.Ass),
			rightArm.shoulder);
		bodySprite.UpdatePhysicsTransformFromStart (
			physics.GetPosition (PhysicsPart.Ass),
			rightArm.shoulder);
		// Upper arms anchor at the shoulder, the segment's end, and point from elbow to shoulder.
		// Hands, legs and feet sit midway along their segments.
		rightShoulderSprite.UpdatePhysicsTransformFromEnd (
			rightArm.upperArmElbow,
			rightArm.shoulder);
		rightHandSprite.UpdatePhysicsTransformFromMiddle (
			rightArm.hand,
			rightArm.lowerArmElbow);
		rightLegSprite.UpdatePhysicsTransformFromMiddle (
			physics.GetPosition (PhysicsPart.RightKnee),
			physics.GetPosition (PhysicsPart.Ass));
		rightFootSprite.UpdatePhysicsTransformFromMiddle (
			physics.GetPosition (PhysicsPart.RightFoot),
			physics.GetPosition (PhysicsPart.RightKnee));
		leftShoulderSprite.UpdatePhysicsTransformFromEnd (
			leftArm.upperArmElbow,
			leftArm.shoulder);
		leftHandSprite.UpdatePhysicsTransformFromMiddle (
			leftArm.hand,
			leftArm.lowerArmElbow);
		leftLegSprite.UpdatePhysicsTransformFromMiddle (
			physics.GetPosition (PhysicsPart.LeftKnee),
			physics.GetPosition (PhysicsPart.Ass));
		leftFootSprite.UpdatePhysicsTransformFromMiddle (
			physics.GetPosition (PhysicsPart.LeftFoot),
			physics.GetPosition (PhysicsPart.LeftKnee));
	}

	/// <summary>
	/// Applies the stored segments to Unity transforms, so it must follow UpdateParticles in the
	/// same frame. The head gets headAnimation's offset and angle on top of its segment.
	/// </summary>
	public void UpdateGraphics ()
	{
		PhysicsBikeSprite frameSprite = bikeSprites [(int)BikePart.Bike];
		PhysicsBikeSprite rearWheelSprite = bikeSprites [(int)BikePart.RearWheel];
		PhysicsBikeSprite frontWheelSprite = bikeSprites [(int)BikePart.FrontWheel];
		PhysicsBikeSprite rearSuspensionSprite = bikeSprites [(int)BikePart.RearSuspension];
		PhysicsBikeSprite frontSuspensionSprite = bikeSprites [(int)BikePart.FrontSuspension];
		PhysicsBikeSprite frontSuspensionCoverSprite = bikeSprites [(int)BikePart.FrontSuspensionCover];
		PhysicsBikeSprite headSprite = bikeSprites [(int)BikePart.Head];
		PhysicsBikeSprite bodySprite = bikeSprites [(int)BikePart.Body];
		PhysicsBikeSprite rightShoulderSprite = bikeSprites [(int)BikePart.RightShoulder];
		PhysicsBikeSprite rightHandSprite = bikeSprites [(int)BikePart.RightHand];
		PhysicsBikeSprite rightLegSprite = bikeSprites [(int)BikePart.RightLeg];
		PhysicsBikeSprite rightFootSprite = bikeSprites [(int)BikePart.RightFoot];
		PhysicsBikeSprite leftShoulderSprite = bikeSprites [(int)BikePart.LeftShoulder];
		PhysicsBikeSprite leftHandSprite = bikeSprites [(int)BikePart.LeftHand];
		PhysicsBikeSprite leftLegSprite = bikeSprites [(int)BikePart.LeftLeg];
		PhysicsBikeSprite leftFootSprite = bikeSprites [(int)BikePart.LeftFoot];

		frameSprite.UpdateSpriteTransform ();
		rearWheelSprite.UpdateSpriteTransform ();
		frontWheelSprite.UpdateSpriteTransform ();
		rearSuspensionSprite.UpdateSpriteTransform ();

		if (frontSuspensionSprite != null)
			frontSuspensionSprite.UpdateSpriteTransform ();

		if (frontSuspensionCoverSprite != null)
			frontSuspensionCoverSprite.UpdateSpriteTransform ();

		headSprite.UpdateSpriteHeadTransform (headAnimation);
		bodySprite.UpdateSpriteTransform ();
		rightShoulderSprite.UpdateSpriteTransform ();
		rightHandSprite.UpdateSpriteTransform ();
		rightLegSprite.UpdateSpriteTransform ();
		rightFootSprite.UpdateSpriteTransform ();
		leftShoulderSprite.UpdateSpriteTransform ();
		leftHandSprite.UpdateSpriteTransform ();
		leftLegSprite.UpdateSpriteTransform ();
		leftFootSprite.UpdateSpriteTransform ();

		// Upper-arm stretch: with editable skins, the transform's x scale becomes the sprite width
		// times the arm's upperArmScale. Otherwise the sprite's height is multiplied by it and the
		// mesh is rebuilt; for example, height 0.5 and scale 1.2 give 0.6.
		if (editableBikeSkins) {
			rightShoulderSprite.spriteTransform.localScale = new Vector3 (rightShoulderSprite.size.x * rightArm.upperArmScale, rightShoulderSprite.size.y, 1);
			leftShoulderSprite.spriteTransform.localScale = new Vector3 (leftShoulderSprite.size.x * leftArm.upperArmScale, leftShoulderSprite.size.y, 1);
		} else {
			rightShoulderSprite.sprite.size = new Vector2 (
				rightShoulderSprite.size.x,
				rightShoulderSprite.size.y * rightArm.upperArmScale);
			leftShoulderSprite.sprite.size = new Vector2 (
				leftShoulderSprite.size.x,
				leftShoulderSprite.size.y * leftArm.upperArmScale);
			rightShoulderSprite.sprite.ReMesh ();
			leftShoulderSprite.sprite.ReMesh ();
		}
	}
    

	/// <summary>
	/// Returns null for parts the skin disables.
	/// </summary>
	public PhysicsBikeSprite GetSprite (BikePart part)
	{
		return bikeSprites [(int)part];
	}

	/// <summary>
	/// Same lookup as GetSprite, typed as the base BikeSprite.
	/// </summary>
	public BikeSprite this[BikePart part] {
		get {
			return bikeSprites [(int)part];
		}
	}
}
