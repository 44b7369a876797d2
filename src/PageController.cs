/*
 * Each frame, maps Pagination.counter values 0 to 4 to the child names One through Five and sends
 * OnClick to every direct child with that name; other counter values do nothing.
 */
using UnityEngine;

public class PageController : MonoBehaviour
{
    
    // Use this for initialization
    void Start ()
    {
    }
    
    // Update is called once per frame
    void Update ()
    {
        // The message repeats every frame while the counter holds; for example, counter 2 clicks
        // "Three" on each Update.
        switch (Pagination.counter) {
        case 0:
            clickChild ("One");
            break;
            
        case 1:
            clickChild ("Two");
            break;
            
        case 2:
            clickChild ("Three");
            break;
            
        case 3:
            clickChild ("Four");
            break;
            
        case 4:
            clickChild ("Five");
            break;
                       
        default:
            break;
        }
    }
    
    void clickChild (string childName)
    {
        for (int i=0; i<gameObject.transform.childCount; i++) {
            
            if (gameObject.transform.GetChild (i).name == childName) {
                gameObject.transform.GetChild (i).SendMessage ("OnClick");
            }
        }
    }
}
