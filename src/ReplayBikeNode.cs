/*
 * Builds and poses the sprite set for a replayed bike. LoadSkin creates one ReplayBikeSprite per
 * BikePart value, with null where a part is disabled or the rider is left out. It parents the
 * sprites under spriteParent and stacks them in depth. For non-player nodes it also merges their
 * textures into an atlas and adds a number plate. UpdateGraphics takes one BikePhysFrame and
 * places each sprite by rotating its local offset by the recorded part angle. Wheel angles are
 * integrated here from recorded angular velocity and zeroed by BikeReset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ReplayBikeNode : BikeNode {
	/// <summary>
	/// Indexed by (int)BikePart, with null entries for parts without a sprite so positions stay
	/// aligned with the enum.
	/// </summary>
	private List<ReplayBikeSprite> bikeSprites;

	public	Transform	spriteParent;

	/// <summary>
	/// Accumulated spin angles in radians, kept in [0, 2π] by UpdateWheelAngle.
	/// </summary>
	public float rearWheelAngle = 0;
	public float frontWheelAngle = 0;

	/// <summary>
	/// Set from loadRider. When false, the rider entries in bikeSprites are null and UpdateGraphics
	/// skips them.
	/// </summary>
	private bool hasRider = true;

	private class ReplayBikeSprite : BikeSprite {
		public ReplayBikeSprite(BikeSkinPart skinPart, int renderQueue, PlayerBikeNode playerNode) : base(skinPart, renderQueue, playerNode) {
		}

        /// <summary>
        /// Rotates the sprite's local offset (position) by part.rot and adds the part origin; for
        /// example, rot π/2 turns offset (1,0) into (0,1). The quaternion (0,0,sin(θ/2),cos(θ/2))
        /// is a rotation by θ radians about z, where θ is the sprite's own rotation plus the
        /// part's.
        /// </summary>
        public void UpdateTransform(ReplayBikePart part) {
            var partPos = new Vector2(part.x, part.y);
            float cosr = Mathf.Cos(part.rot);
            float sinr = Mathf.Sin(part.rot);
            var offset = new Vector2(cosr * position.x - sinr * position.y, sinr * position.x + cosr * position.y);
            float rot = rotation + part.rot;
            Quaternion quaternion = new Quaternion(0, 0, Mathf.Sin(rot / 2), Mathf.Cos(rot / 2));
            spriteTransform.localPosition = partPos + offset;
            spriteTransform.localRotation = quaternion;
        }

		/// <summary>
		/// Works like UpdateTransform, but the angle comes from the caller. This lets wheels use
		/// the accumulated spin angle and suspension sprites use the suspension angle at the
		/// wheel's position.
		/// </summary>
		public void UpdateWheelTransform(ReplayWheel part, float partRotation) {
            var partPos = new Vector2(part.x, part.y);
            float cosr = Mathf.Cos(partRotation);
            float sinr = Mathf.Sin(partRotation);
            var offset = new Vector2(cosr * position.x - sinr * position.y, sinr * position.x + cosr * position.y);
			float rot = rotation + partRotation;
            Quaternion quaternion = new Quaternion(0, 0, Mathf.Sin(rot / 2), Mathf.Cos(rot / 2));
            spriteTransform.localPosition = partPos + offset;
            spriteTransform.localRotation = quaternion;
		}

		/// <summary>
		/// Adds the head animation's offset before rotating, so the head's movement follows the
		/// torso's orientation. Its rotation is summed with the torso and sprite rotation.
		/// </summary>
		public void UpdateHeadTransform(ReplayBikePart part, HeadAnimation headAnimation) {
            var partPos = new Vector2(part.x, part.y);
            float cosr = Mathf.Cos(part.rot);
            float sinr = Mathf.Sin(part.rot);
            float offsetX = position.x + headAnimation.position.x;
            float offsetY = position.y + headAnimation.position.y;
            var offset = new Vector2(cosr * offsetX - sinr * offsetY, sinr * offsetX + cosr * offsetY);
			float rot = part.rot + rotation + headAnimation.rotation;
            Quaternion quaternion = new Quaternion(0, 0, Mathf.Sin(rot / 2), Mathf.Cos(rot / 2));
            spriteTransform.localPosition = partPos + offset;
            spriteTransform.localRotation = quaternion;
        }
	}

	public ReplayBikeNode(Transform parent, BikeSkin skin, bool loadRider = true, PlayerBikeNode playerNode = null)
	{
		this.spriteParent = parent;
		LoadSkin(skin, loadRider, playerNode);
	}

	public void LoadSkin(BikeSkin skin, bool loadRider, PlayerBikeNode playerNode = null) {
		// A player node overrides the given skin.
		if (playerNode != null)
			skin = playerNode.skin;

		if (bikeSprites == null) {
			bikeSprites = new List<ReplayBikeSprite>();
		} else {
			// On reload, destroys the previous sprite objects before the list is rebuilt.
			foreach (var sprite in bikeSprites) {
				if (sprite != null)
					GameObject.Destroy(sprite.spriteTransform.gameObject);
			}
			bikeSprites.Clear();
		}

		hasRider = loadRider;

        headAnimation = new HeadAnimation(skin.head);

		var bikeParts = Enum.GetValues(typeof(BikePart));
		var sprites = new List<Sprite>();

		int bikePlateIndex = -1;

		for (int i = 0; i < bikeParts.Length; i++) {
			var bikePart = (BikePart)bikeParts.GetValue(i);

			// This is an index into sprites, which holds only enabled sprites, so it can differ
			// from the bikeSprites index when earlier parts were skipped. The atlas result is read
			// at this same index below.
			if (bikePart == BikePart.Bike) // save bike index to create number plate later
				bikePlateIndex = sprites.Count;

			if (loadRider == false && (
				bikePart == BikePart.RightHand ||
				bikePart == BikePart.RightShoulder ||
				bikePart == BikePart.RightFoot ||
				bikePart == BikePart.RightLeg ||
				bikePart == BikePart.Head ||
				bikePart == BikePart.Body ||
				bikePart == BikePart.LeftHand ||
				bikePart == BikePart.LeftShoulder ||
				bikePart == BikePart.LeftFoot ||
				bikePart == BikePart.LeftLeg)) {

				// Keeps a placeholder so later entries stay at their (int)BikePart position.
				bikeSprites.Add(null);
				continue;
			}

			var skinPart = skin.GetSkinPart(bikePart);

			if (skinPart.isEnabled) {
				var sprite = new ReplayBikeSprite(skinPart, 0, playerNode);
                sprite.spriteTransform.parent = spriteParent;

				// Later enum values get a smaller depth and so a smaller shift. With 20 values,
				// part 0 moves boundsOffsetZ by -10 and part 19 by -0.5.
				float depth = Enum.GetValues(typeof(BikePart)).Length - (int)bikePart;
                sprite.sprite.boundsOffsetZ -= depth / 2f;

				switch (bikePart) {
				case BikePart.FrontSuspensionCover:
				case BikePart.Bike:
				case BikePart.RearSuspension:
				case BikePart.FrontSuspension:
				case BikePart.RearWheel:
				case BikePart.FrontWheel:
					// These six frame and wheel parts are deactivated while
					// EasterEggManager.useAracuanBike is set.
					sprite.sprite.gameObject.SetActive(!EasterEggManager.useAracuanBike);
					break;
				}

				bikeSprites.Add(sprite);
				sprites.Add(sprite.sprite);
			}
			else {
				bikeSprites.Add(null);
			}
		}

		if (playerNode == null) {
			// Only non-player nodes merge an atlas and add a plate. With a playerNode, the plate
			// is flagged as painted on the bike instead.
			var sprites2 = Sprite.MergeTexturesToAtlas(sprites);

			spriteMaterial = sprites[0].renderer.sharedMaterial;

			if (bikePlateIndex >= 0) {
				var pbikeHotspot = skin.skinParts[BikePart.Bike].hotspot;
				Vector2? bikeHotspot = pbikeHotspot;
				AddPlate(sprites2[bikePlateIndex], skin.numberPlateText, bikeHotspot);
			}
		} else {
			spriteMaterial = sprites[0].renderer.sharedMaterial;

			platePaintedOnBike = true;
		}

		CreateRocket(bikeSprites[7].sprite.transform, BikeSkin.LoadSettingsDictionary(skin.bikeNumber, "bike"));
	}

	public void RestartFromBeginning() {
		BikeReset();
	}

	public void BikeReset() {
		rearWheelAngle = 0;
		frontWheelAngle = 0;
	}

	public void UpdateGraphics(BikePhysFrame frame) {
		var	bike			= bikeSprites[(int)BikePart.Bike];
		var	rearWheel		= bikeSprites[(int)BikePart.RearWheel];
		var	frontWheel		= bikeSprites[(int)BikePart.FrontWheel];
		var	rearSuspension	= bikeSprites[(int)BikePart.RearSuspension];
		var	frontSuspension	= bikeSprites[(int)BikePart.FrontSuspension];
        var frontSuspensionCover = bikeSprites[(int)BikePart.FrontSuspensionCover];
		var	head			= bikeSprites[(int)BikePart.Head];
		var body = bikeSprites[(int)BikePart.Body];
		var rightArm		= bikeSprites[(int)BikePart.RightHand];
		var rightUpperArm	= bikeSprites[(int)BikePart.RightShoulder];
		var rightFoot		= bikeSprites[(int)BikePart.RightFoot];
		var rightThigh		= bikeSprites[(int)BikePart.RightLeg];
		var leftArm =		bikeSprites[(int)BikePart.LeftHand];
		var leftUpperArm =	bikeSprites[(int)BikePart.LeftShoulder];
		var leftFoot = bikeSprites[(int)BikePart.LeftFoot];
		var leftThigh = bikeSprites[(int)BikePart.LeftLeg];
		
		// Rider sprites are null when no rider was loaded, hence the hasRider guard.
		if (hasRider) {
			body.UpdateTransform(frame.torso);
			
			// The head animation advances from the torso angle before the head is placed relative
			// to the torso.
			headAnimation.Update(frame.torso.rot);
			head.UpdateHeadTransform(frame.torso, headAnimation);

			rightUpperArm.UpdateTransform(frame.rightUpperArm);
			rightArm.UpdateTransform(frame.rightLowerArm);

            rightThigh.UpdateTransform(frame.rightThigh);
            rightFoot.UpdateTransform(frame.rightCalf);

			leftUpperArm.UpdateTransform(frame.leftUpperArm);
			leftArm.UpdateTransform(frame.leftLowerArm);

            leftThigh.UpdateTransform(frame.leftThigh);
            leftFoot.UpdateTransform(frame.leftCalf);

			// Stretches the upper arms along y by the frame's scale, so 0.8 gives 80% of the base
			// height. ReMesh rebuilds the mesh so the new size shows.
			rightUpperArm.sprite.size = new Vector2(rightUpperArm.size.x, rightUpperArm.size.y * frame.arm.upperArmScale);
			leftUpperArm.sprite.size = new Vector2(leftUpperArm.size.x, leftUpperArm.size.y * frame.arm.upperArmScale);

			rightUpperArm.sprite.ReMesh();
			leftUpperArm.sprite.ReMesh();
		}
		
		bike.UpdateTransform(frame.frame);
		// Wheel angles advance by Time.deltaTime on each call, not by replay time.
		rearWheelAngle = UpdateWheelAngle(rearWheelAngle, frame.rearWheel.angVel);
		frontWheelAngle = UpdateWheelAngle(frontWheelAngle, frame.frontWheel.angVel);
		rearWheel.UpdateWheelTransform(frame.rearWheel, rearWheelAngle);
		frontWheel.UpdateWheelTransform(frame.frontWheel, frontWheelAngle);

		// Suspension sprites sit at the wheel centre and turn by the recorded suspension angle.
		// The front ones are optional and null-checked.
		rearSuspension.UpdateWheelTransform(frame.rearWheel, frame.rearWheel.suspensionAngle);
		if (frontSuspension != null)
			frontSuspension.UpdateWheelTransform(frame.frontWheel, frame.frontWheel.suspensionAngle);
		if (frontSuspensionCover != null)
			frontSuspensionCover.UpdateWheelTransform(frame.frontWheel, frame.frontWheel.suspensionAngle);
	}
	
	/// <summary>
	/// Subtracts dt·vel and wraps once; for example, 0.1 - 0.02·10 = -0.1 becomes about 6.18. A
	/// change larger than 2π in one call is not fully wrapped.
	/// </summary>
	private float UpdateWheelAngle(float angle, float vel) {
		angle -= Time.deltaTime * vel;
		if (angle > (2 * Mathf.PI))
			angle -= (2 * Mathf.PI);
		else if (angle < 0)
			angle += (2 * Mathf.PI);
		
		return angle;
	}
	
	/// <summary>
	/// Hides the base indexer and returns null for parts without a sprite.
	/// </summary>
	public new BikeSprite this[BikePart part] {
		get { return bikeSprites[(int)part]; }
	}
}
