/*
 * Edge marker for a replay bike. Each Set call maps the bike's body onto UI coordinates and places
 * the marker 100 units inside the UI edge in the bike's direction. It turns the arrow to match and
 * shows the distance with up to four digit sprites. The marker shows only when the bike is outside
 * the UI area and its rounded distance is above 5. Start caches the digit positions that Set
 * offsets.
 */
using UnityEngine;

public class OpponentArrow : MonoBehaviour
{
	private const float magicScale = 2.5f;

    [SerializeField] private UIRoot uiRoot;
    [SerializeField] private GameObject arrow;
    [SerializeField] private GameObject distance;
    [SerializeField] private UISprite d0;
    [SerializeField] private UISprite d1;
    [SerializeField] private UISprite d2;
    [SerializeField] private UISprite d3;
    [SerializeField] private UISprite dM;

    private Vector2 d0Pos;
    private Vector2 d1Pos;
    private Vector2 d2Pos;
    private Vector2 d3Pos;
    private Vector2 dMPos;

    private Camera hudCamera;

    private Vector2 p1;
    private Vector2 p2;

    private int lastDistance;

    private static readonly string[] cachedDigits = new string[10] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };

    private void Start()
    {
        hudCamera = uiRoot.gameObject.GetComponentInChildren<Camera>();

        d0Pos = d0.cachedTransform.localPosition;
        d1Pos = d1.cachedTransform.localPosition;
        d2Pos = d2.cachedTransform.localPosition;
        d3Pos = d3.cachedTransform.localPosition;
        dMPos = dM.cachedTransform.localPosition;
    }

    public void Set(ReplayBike bike, PlayerBike player)
    {
        var ratio = (float)Screen.width / Screen.height;
        var height = uiRoot.manualHeight;

        var bikePointOnScreen = (Vector2)(Camera.main.WorldToScreenPoint(bike.replayBikeNode[BikePart.Body].spriteTransform.position));
        // Screen pixels are scaled to UI units. For example, a 1920x1080 screen with manualHeight
        // 720 gives uiSize (1280, 720) and centre (640, 360). A bike at pixel (1920, 540) then
        // maps to (1280, 360), so vector is (640, 0).
        var bikePointOnScreen2 = bikePointOnScreen / Screen.height * height;

        var uiSize = new Vector2(ratio * height, height);
        var uiCenter = uiSize / 2;

        var vector = bikePointOnScreen2 - uiCenter;
        var fromCenter = vector;

        // Dividing by the larger axis moves the point onto a rectangle inset 100 from each edge
        // and keeps its direction, so (640, 0) becomes (540, 0).
        if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
        {
            vector = vector / (Mathf.Abs(vector.x) / (uiCenter.x - 100));
        }
        else
        {
            vector = vector / (Mathf.Abs(vector.y) / (uiCenter.y - 100));
        }

        var a = new Vector2(-uiCenter.x + 100, -uiCenter.y + 100);
        var b = new Vector2(uiCenter.x - 100, uiCenter.y - 100);
        // True when the raw offset exceeds half the UI size on either axis. In the example, 640 -
        // 100 is 540, which is not more than 540, so that bike is not yet off-screen.
        var bool1 = fromCenter.x + 100 < a.x || fromCenter.x - 100 > b.x || fromCenter.y + 100 < a.y || fromCenter.y - 100 > b.y;

        // Convert.ToInt32 rounds to nearest with ties to even. A gap of 14 gives 5.6, which rounds
        // to 6 and passes the > 5 test.
        var distanceInt = System.Convert.ToInt32((bike.bikePos - player.bikePos).magnitude / magicScale);
        var bool2 = distanceInt > 5;

        var show = bool1 && bool2;

        distance.SetActive(show);

        if (show)
        {
            var t1 = arrow.transform;
            t1.localRotation = Quaternion.AngleAxis(Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg, Vector3.forward);

            var t2 = distance.transform;
            t2.localPosition = vector;

            // Digits are rewritten only when the rounded distance changes. d3 holds the ones, and
            // d2, d1 and d0 are enabled only while a higher place remains, so 125 shows 1, 2, 5
            // with d0 off.
            if (distanceInt != lastDistance)
            {
                lastDistance = distanceInt;

                var tmpDist = distanceInt;
                d3.spriteName = cachedDigits[tmpDist % 10];
                tmpDist /= 10;
                d2.spriteName = cachedDigits[tmpDist % 10];
                d2.enabled = tmpDist > 0;
                tmpDist /= 10;
                d1.spriteName = cachedDigits[tmpDist % 10];
                d1.enabled = tmpDist > 0;
                tmpDist /= 10;
                d0.spriteName = cachedDigits[tmpDist % 10];
                d0.enabled = tmpDist > 0;

                // On the left side, the digits and dM shift by f = 12 * (digits shown - 3) from
                // their Start positions, for example -24 for one digit and 12 for four. On the
                // right side, f is 0.
                var f = 0f;
                if (vector.x < 0)
                {
                    var number = 0;
                    if (d0.enabled)
                    {
                        number = 4;
                    }
                    else if (d1.enabled)
                    {
                        number = 3;
                    }
                    else if (d2.enabled)
                    {
                        number = 2;
                    }
                    else if (d3.enabled)
                    {
                        number = 1;
                    }
                    f = 12f - 12f * (4 - number);
                }

                d0.cachedTransform.localPosition = new Vector3(d0Pos.x + f, d0Pos.y, 0);
                d1.cachedTransform.localPosition = new Vector3(d1Pos.x + f, d1Pos.y, 0);
                d2.cachedTransform.localPosition = new Vector3(d2Pos.x + f, d2Pos.y, 0);
                d3.cachedTransform.localPosition = new Vector3(d3Pos.x + f, d3Pos.y, 0);
                dM.cachedTransform.localPosition = new Vector3(dMPos.x + f, dMPos.y, 0);
            }
        }
    }

    private void OnDrawGizmos()
    {
    }
}
