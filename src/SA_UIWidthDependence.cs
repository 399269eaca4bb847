/*
 * Resizes and repositions a UI element in proportion to screen width, using a reference rectangle
 * and screen size recorded in edit mode. With KeepRatioInEdiotr set, the editor applies that
 * reference instead and locks the RectTransform. In play mode the reference is applied on Awake,
 * and again every frame unless CaclulcateOnlyOntStart is set.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent (typeof (RectTransform))]
public class SA_UIWidthDependence : MonoBehaviour {

    private RectTransform _rect;

    public bool KeepRatioInEdiotr = false;
    public bool CaclulcateOnlyOntStart = false;

    public Rect InitialRect = new Rect ();

	[HideInInspector]
	public Rect InitialScreen = new Rect ();
	

	void Awake () {
        if (Application.isPlaying) {
            ApplyTransformation ();
        }
	}


	void Update () {

		
		if(!Application.isPlaying) {

			
			if(!KeepRatioInEdiotr) {
				InitialRect = new Rect (rect.anchoredPosition.x, rect.anchoredPosition.y, rect.rect.width, rect.rect.height);
				InitialScreen = new Rect (0, 0, Screen.width, Screen.height);
				rect.hideFlags = HideFlags.None;
			} else {
				ApplyTransformation ();
				rect.hideFlags = HideFlags.NotEditable;
			}
		} else {
			
			if(!CaclulcateOnlyOntStart) {
				ApplyTransformation ();
			}
		}
	
	}


	/// <summary>
	/// Example: a reference screen 800 wide and a rect of 200x100 at (40,20), on a screen now 1600
	/// wide, give width 400, height 200 and position (80,40). InitialRect width and height must be
	/// non-zero, or the results are not finite.
	/// </summary>
	public void ApplyTransformation() {
		
		float scaleDiff = InitialScreen.width / InitialRect.width;
		float SZRatio = InitialRect.height / InitialRect.width;
		
		
		float width = Screen.width / scaleDiff;
		float height = width * SZRatio;
		
		
		float yp = InitialRect.y/InitialRect.height;
		float xp = InitialRect.x/InitialRect.width;
		
		
		float py = height * yp;
		float px  = width * xp;
		
		
		rect.anchoredPosition = new Vector2(px, py);
		rect.sizeDelta   = new Vector2(width, height);
	}


	public RectTransform rect {
		get {
			if(_rect == null) {
				_rect = GetComponent<RectTransform>();
			}
			return _rect;
		}
	}


    /// <summary>
    /// Clears the NotEditable flag set in edit mode, so the RectTransform can be edited again once
    /// this component is removed.
    /// </summary>
    void OnDestroy() {
        rect.hideFlags = HideFlags.None;
    }
}
