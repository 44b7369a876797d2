/*
 * Builds and drives a bike, optionally with its rider, on the menu layer for menus. Create sets up
 * the object and its ReplayBikeNode; SetPose stores a frame and stops its wheels from spinning.
 * LateUpdate then turns the wheels in step with the object's horizontal position and redraws the
 * stored pose every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuBike : MonoBehaviour
{
	public ReplayBikeNode bikeNode;
	public BikeSkin skin;

	private bool showRider;
	private bool isSilhouette;
	BikePose pose;

	public static MenuBike Create(BikeSkin skin, bool showRider, bool isSilhouette, float scale)
	{
		var go = new GameObject();
		go.name = "Bike";
		var bikeAvatar = go.AddComponent<MenuBike>();

		bikeAvatar.skin = skin;
		bikeAvatar.showRider = showRider;
		bikeAvatar.isSilhouette = isSilhouette;

		bikeAvatar.ResetBikeNode();

		go.transform.localScale = scale * Vector3.one;

		go.layer = GameObjectLayers.Menu;

		return bikeAvatar;
	}

	public void ResetBikeNode()
	{
		if (bikeNode != null)
		{
			// The children are gathered into a list before any is destroyed, so the transform is
			// not changed while it is being enumerated.
			var childGO = new List<GameObject>();
			foreach (Transform child in transform)
				childGO.Add(child.gameObject);
			childGO.ForEach(child => Destroy(child));
		}

		bikeNode = new ReplayBikeNode(transform, skin, showRider);
		bikeNode.SetRenderQueue(3999);

		Setup();

		if (isSilhouette)
		{
			bikeNode.spriteMaterial.shader = Resources.Load<Shader>("Materials/Alpha Blend Shader No Depth Test Silhouette");
		}
	}

	void Setup()
	{
		bikeNode.SetRenderQueue(3999);
		for (var i = 0; i < bikeNode.spriteParent.childCount; i++)
		{
			var s = bikeNode.spriteParent.GetChild(i);
			var scale = 1f;
			s.localScale = new Vector3(scale, scale, scale);
			var go = s.gameObject;
			go.layer = GameObjectLayers.Menu;
		}
	}

	public void SetPose(BikePose pose)
	{
		this.pose = pose;

		// Zeroing the wheel speeds keeps the wheels from spinning on their own, leaving
		// LateUpdate's position-based angle to turn them.
		pose.frame.rearWheel.angVel = pose.frame.frontWheel.angVel = 0f;

		bikeNode.UpdateGraphics(pose.frame);
	}

	// Update is called once per frame
	void Update()
	{
		bikeNode.Update();
	}

	void LateUpdate()
	{
		// The wheels turn one full revolution backward for each unit the object moves right. For
		// example, x = 0.5 gives an angle of -π.
		bikeNode.rearWheelAngle = bikeNode.frontWheelAngle = -transform.position.x * 2f * Mathf.PI;

		bikeNode.UpdateGraphics(pose.frame);
	}

	public void SetSkin(BikeSkin skin, bool isSilhouette)
	{
		bikeNode.LoadSkin(skin, true);
		Setup();
		if (isSilhouette)
		{
			bikeNode.spriteMaterial.shader = Resources.Load<Shader>("Materials/Alpha Blend No Depth Test Silhouette");
		}
	}
	/// <summary>
	/// Gives the bike the render queue of the widget's draw-call material. Nothing changes when the
	/// widget has no draw call or no material.
	/// </summary>
	public void SetRenderOrderTarget( UIWidget target )
	{
		if( target == null )
			return;
		if( target.drawCall == null)
			return;
		MeshRenderer targetRenderer = target.drawCall.GetComponent<MeshRenderer>();
		if(targetRenderer && targetRenderer.sharedMaterial)
		{
			bikeNode.SetRenderQueue(targetRenderer.sharedMaterial.renderQueue);
		}
	}
}
