/*
 * Builds an on-screen dialog on a shared "Notification" object, made of a button texture, a
 * message text and a background texture. For the error type it also adds a camera tagged
 * MainCamera, switches off the object named "Main Camera" and adds a black overlay. The static
 * initialized flag makes later Init calls reuse the components already built instead of creating
 * them again. Update watches a fixed screen rectangle and quits the application when an error
 * dialog is clicked there.
 */
using UnityEngine;
public class MessageDialougeLite : MonoBehaviour 
{    
	public enum messageType{error, notification};
	private messageType type;
	public Texture2D buttonSkin;
	public GUITexture errorBGCanvas;
	private GUITexture buttonSkinCanvas;
	public GameObject messageGO, button;
	public string buttonText =string.Empty, messageText = string.Empty;
	/// <summary>
	/// Static, so all instances share it; only dismissing an error dialog in Update sets it back to
	/// false.
	/// </summary>
	public static bool initialized=false;
	
	public void Init(string textForButton, string textForMesasge, string textureForWindow, string textureForButton, messageType setType)
	{
		// Awake must run first so that messageGO points at the existing or newly created
		// "Notification" object before anything is attached to it.
		Awake();
		type = setType;
		
	    if (!initialized)
	    {
			if(type==messageType.error)
			{
				//Add a new camera that will cover the whole screen and not aloow any other clicks to run through
				Camera NewCam = messageGO.AddComponent(typeof(Camera)) as Camera;
				messageGO.AddComponent(typeof(GUILayer));
				messageGO.AddComponent(typeof(AudioSource));
				NewCam.enabled=true;
				NewCam.transform.gameObject.tag = "MainCamera";
				GameObject.Find("Main Camera").active = false;
			}
				
			//the button of the dialog
			button = new GameObject("Button");
			button.transform.parent = messageGO.transform;
			
			buttonSkinCanvas = button.AddComponent<GUITexture>();
			// The inset uses negative sizes; on a 1000x800 screen this gives x 850, y 600, width
			// -700, height -720.
			buttonSkinCanvas.pixelInset = new Rect(0.85f * Screen.width,
													0.75f * Screen.height, 
													-1 * (0.7f * Screen.width), 
													-1 * (0.9f * Screen.height));
			
	          //add a dialoge box that will pop up giving details of the error message, on its own
	          //object: an object holds one GUIElement, and this one holds the background
		    GameObject text = new GameObject("Text");
		    text.transform.parent = messageGO.transform;
		    GUIText errorText = text.AddComponent<GUIText>();
		    errorText.pixelOffset =  new Vector2(0.5f * Screen.width, 0.5f * Screen.height);
		    errorText.text = textForMesasge;
			
			
	        errorBGCanvas = messageGO.AddComponent<GUITexture>();
	        errorBGCanvas.pixelInset = new Rect(0.65f * Screen.width, 
														0.65f * Screen.height, 
														-1 * (0.3f * Screen.width), 
														-1 * (0.3f * Screen.height));
			
			if(type==messageType.error)
			{
		        GameObject black = new GameObject();
		        black.transform.parent = messageGO.transform;
		        black.name = "Black BG";
		        GUITexture blackCanvas = black.AddComponent<GUITexture>();
		        // A zero-size rect placed at the screen centre.
		        blackCanvas.pixelInset = new Rect(0.5f * Screen.width,  
														0.5f * Screen.height,
														0, 
														0);
		        blackCanvas.texture = Resources.Load("Black", typeof(Texture2D)) as Texture2D;
			}
	        initialized = true;
	   }
	   else
	   {
    		// This branch relies on a child named "Button" under "Notification" that an earlier
    		// Init created.
    		errorBGCanvas = messageGO.GetComponent(typeof(GUITexture))as GUITexture;
			buttonSkinCanvas = GameObject.Find("Notification/Button").GetComponent(typeof(GUITexture))as GUITexture;
	   }
		 
		buttonText = textForButton;
		messageText = textForMesasge;
		Debug.Log(errorBGCanvas);
		// Both branches end here, so the window and button textures are reloaded from Resources on
		// every call.
		errorBGCanvas.texture = Resources.Load(textureForWindow, typeof(Texture2D)) as Texture2D;
		buttonSkinCanvas.texture = Resources.Load(textureForButton, typeof(Texture2D)) as Texture2D;
	}
	
	// Use this for initialization
	public void Awake() 
	{
		messageGO = GameObject.Find("Notification");
		if (messageGO == null)
		{
		    messageGO = new GameObject("Notification");
		    // GetType() adds the runtime type of this component to the new object.
		    messageGO.AddComponent(GetType());
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
	    // Input.mousePosition counts up from the bottom-left corner. On a 1000x800 screen the hit
	    // area is x 350 to 650 and y 168 to 248.
	    if (new Rect(0.35f * Screen.width, Screen.height - 0.79f * Screen.height , 0.3f * Screen.width , 0.1f * Screen.height).Contains(Input.mousePosition)){
	           if (Input.GetMouseButtonUp(0))
	        {
	            // A click on a notification-type dialog has no effect here.
	            if(type==messageType.error)
	            {
	            Application.Quit();
	            Destroy(messageGO, 0.1f);
	            initialized = false;
	            }
	        }
	    }
	}
}
