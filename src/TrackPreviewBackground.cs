/*
 * Animates a tiled background sprite and a horizontal line. SetupBackground must run first to
 * create the sprite and materials; until then Update does nothing. Each frame both colors
 * ping-pong between their start and end values, and the line slides down at lineMoveSpeed, jumping
 * back to the top once it reaches the bottom.
 */
using UnityEngine;

public class TrackPreviewBackground : MonoBehaviour {
	
	public Color backgroundStartColor;
	public Color backgroundEndColor;
	public Color lineStartColor;
	public Color lineEndColor;
	
	public float colorTweenSpeed = 0.5f;
	public float lineMoveSpeed = 50f;
	
	private float timer = 0.0f; 
	
	private Sprite sprite;
	private Material spriteMaterial;
	private Material lineMaterial;
	
	private Color backgroundColor;
	private Color lineColor;
	
	private float lineMaxY = 0.0f;
	private float lineMinY = 0.0f;
	private float linePosY;
	
	public Transform line;
	
	private void Update() {
		if (sprite) {
			
			// timer runs 0 to 1 and back every 2/colorTweenSpeed seconds, which is 4 seconds at
			// the default 0.5.
			timer = Mathf.PingPong(Time.time * colorTweenSpeed, 1.0f);
			
			backgroundColor = Color.Lerp(backgroundStartColor, backgroundEndColor, timer);
			lineColor = Color.Lerp(lineStartColor, lineEndColor, timer);
			
			spriteMaterial.SetColor("_Color", backgroundColor);
			lineMaterial.SetColor("_Color", lineColor);
			
			if (linePosY > lineMinY) {
				linePosY -= Time.deltaTime * lineMoveSpeed;
			}
			else {
				linePosY = lineMaxY;
			}
			
			line.position = new Vector3(line.position.x, linePosY, line.position.z);
		}
	}
	
	public void SetupBackground(Vector3 trackSize, Vector3 trackCenter) {
		sprite = Sprite.Create("Background", "Backgrounds/holodeck/holodeck", "Materials/TexturedWithColor");
		sprite.transform.parent = transform;
		sprite.name = "Sprite";
		
		// The sprite is the track size plus 300 on each axis. The line spans its full width and is
		// 3 units tall.
		sprite.size = sprite.size = trackSize + new Vector3(300, 300, 0);
		line.localScale = new Vector3(sprite.size.x, 3, 1);
		
		sprite.transform.position = new Vector3(trackCenter.x, 0, 15);
		
		//Setup Line Animation
		lineMaxY = sprite.size.y * 0.5f;
		// With a sprite height of 500, lineMaxY is 250; starting from the initial 0, lineMinY
		// becomes -250.
		lineMinY -= lineMaxY;
		linePosY = lineMaxY; 
		
		line.position = new Vector3(trackCenter.x, linePosY, 0);
		
		//Rebuild Sprite
		sprite.ReMesh();
		sprite.initialized = true;
		
		sprite.SetTextureScale(new Vector2(sprite.size.x / 5, sprite.size.y / 5));
		
		spriteMaterial = sprite.renderer.material;
		lineMaterial = line.renderer.material;
		
		//Layer on top of environment 0, below 1
		lineMaterial.renderQueue = 2003;
		spriteMaterial.renderQueue = 2002;
	}
}
