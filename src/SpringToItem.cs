/*
 * Snaps a horizontal scroll view to whole grid cells and can auto-advance it one cell at a time.
 * OnPress tracks whether it is held. Update counts unpressed real time and, once that passes
 * autoScrollToNextAfterTime, springs to the next cell, wrapping to the first after the last child.
 */
using UnityEngine;
using System;
using Drasania.Net;
using Random = UnityEngine.Random;

[RequireComponent(typeof(UIGrid))]
public class SpringToItem : MonoBehaviour {	
	
	public float autoScrollToNextAfterTime = 0;
	private bool isPressed;
	private float notPressedForTime = 0;
	
	private void OnDragEnd() {
		UIScrollView view = NGUITools.FindInParents<UIScrollView>(transform);
		float posX = view.transform.localPosition.x;
		UIGrid wrapContent = GetComponent<UIGrid>();
		float cellWidth = wrapContent.cellWidth; 


		// Rounds to the nearest multiple of the cell width: posX -230 with width 100 gives -200.
		posX = Mathf.RoundToInt(posX / cellWidth) * cellWidth;
		
		SpringPanel.Begin(view.panel.gameObject, new Vector3(posX, 0, 0), 12);
	}
	
	private void OnPress(bool isPressed)
	{
		this.isPressed = isPressed;
	}
	
	private void Update()
	{
		// The flag named transitioning is true only when neither the popup system nor the menu
		// system is transitioning. A time of 0 disables auto-scrolling.
		bool transitioning = !PopupSystem.instance.IsTransitioning() && !MenuSystem.instance.IsTransitioning();
		if ( autoScrollToNextAfterTime>0 && transitioning ) {
			if ( isPressed ) { notPressedForTime = 0;}
	        else { notPressedForTime += RealTime.deltaTime; }

	        
			if ( notPressedForTime > autoScrollToNextAfterTime ) {
				notPressedForTime = 0;
				UIScrollView view = NGUITools.FindInParents<UIScrollView>(transform);
				float posX = view.transform.localPosition.x;
				UIGrid wrapContent = GetComponent<UIGrid>();
				float cellWidth = wrapContent.cellWidth; 
				
				// go to next
				posX -= cellWidth;
				
				posX = Mathf.RoundToInt(posX / cellWidth) * cellWidth;
				
				// Moving forward makes posX more negative. With 5 children, -500 is index 5, which
				// is greater than 4, so it wraps to 0.
				if ( -posX/cellWidth > wrapContent.transform.childCount-1 ) {
					posX = 0;
				}
				
				SpringPanel.Begin(view.panel.gameObject, new Vector3(posX, 0, 0), 4);
			}
		}
	}

}
