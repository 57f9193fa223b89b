/*
 * Snaps a ScrollRect's content to the nearest child page after a drag by easing the normalized
 * position toward precomputed stops each frame. Start collects one ScrollElement per content
 * child. A short delay later, setPositions turns each child's anchored x into a normalized scroll
 * value and jumps to the page that matches DataController's selected level. OnDrag records the
 * page nearest where the drag began and cancels any running snap. OnEndDrag picks the target page,
 * moving one step further on a fast fling that stayed on its start page, and Update eases toward
 * it while scaling the pages. Pagination toggles follow the current page by child index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	public Transform pagination;
	float totalWidth;

	ScrollElement[] elements;
	/// <summary>
	/// Normalized scroll position of each page, filled by setPositions; it is null until then,
	/// which is why the drag handlers check it.
	/// </summary>
	float[] points;
	
	private ScrollRect scroll;

	private bool LerpH;
	private float targetH;

	private bool LerpV;
	private float targetV;

	private int currentElement;

	/// <summary>
	/// Page nearest to the scroll position at the first OnDrag of a gesture; OnEndDrag compares
	/// against it to detect flings.
	/// </summary>
	private int dragStartNearest;
	
	[Tooltip("Snap horizontally")]
	public bool snapInH = true;
	[Tooltip("Snap vertically")]
	public bool snapInV = true;
	
	public float snapSpeed = 10f; // Responsiveness of snapping.
	public float inertiaCutoffMagnitude = 200f; // If your elements are very large, you may need to raise this value.
	public float activeElementScale = 1f;
	public float inactiveElementScale = 1f;

	int pageCount = 1;
	/// <summary>
	/// True until the first OnDrag of a gesture captures dragStartNearest; OnEndDrag and GotoLevel
	/// set it back.
	/// </summary>
	bool dragInit = true;

	/// <summary>
	/// Multiplied by 720 in setPositions to get the width taken off the content width when mapping
	/// pages to scroll positions.
	/// </summary>
	float screenRate;

	void Start() {
		scroll = gameObject.GetComponent<ScrollRect> ();
        scroll.inertia = true;

		pageCount = scroll.content.transform.childCount;

		elements = new ScrollElement[pageCount];
		
		for (int i = 0; i < pageCount; i++) 
		{
			// Pairs the i-th ScrollElement found under content with the i-th child slot, so index
			// i in elements, points and pagination all refer to the same page.
			elements[i] = scroll.content.transform.GetComponentsInChildren<ScrollElement>()[i];
		}

		screenRate = (float)Screen.width/(float)Screen.height;

		// setPositions reads the content rect width, so it runs 0.1 seconds later instead of
		// inside Start.
		Invoke ("setPositions", 0.1f);
	}

	void setPositions()
	{
		totalWidth = scroll.content.rect.width;

		if(pageCount > 0)
		{
			points = new float[pageCount];

			for (int i = 0; i < pageCount; i++)
			{
				// Maps a child's fraction of the content width onto the scrollable range. Example:
				// totalWidth 3000 and screenRate 1.5 give 1080 and scale 3000/1920 = 1.5625, so a
				// child at x 2100 (0.7) maps to 0.5 + 0.2 * 1.5625 = 0.8125.
				float scale = totalWidth/(totalWidth - screenRate*720);

				float normalizedPos = scroll.content.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition.x / totalWidth;

				float value = 0.5f + ((normalizedPos - 0.5f)*scale);

				points[i] = value;
			}
		}
		else
		{
			// With no pages, a single stop at 0 keeps points non-null.
			points = new float[1];
			points[0] = 0;
		}
		
		// Set to selected level
		for(int i=0;i<pageCount;i++)
		{
			// GotoTarget jumps without easing; if no element matches, the scroll stays where it
			// is.
			if(DataController.instance.selectedLevel == elements[i].levelType)
			{
				GotoTarget(i);
				break;
			}
		}
	}

	void Update()
	{
		// Snap
		if (LerpH) 
		{
			// Each frame closes a fraction snapSpeed * deltaTime of the remaining gap, for example
			// 10 * 0.016 = 0.16, so the motion slows as it nears the target.
			scroll.horizontalNormalizedPosition = Mathf.Lerp (scroll.horizontalNormalizedPosition, targetH, snapSpeed * Time.deltaTime);

			for (int i = 0; i < pageCount; i++)
			{
				if(i == currentElement)
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * activeElementScale, snapSpeed * Time.deltaTime);
				else
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * inactiveElementScale, snapSpeed * Time.deltaTime);
			}

			// Stop
			if (Mathf.Abs(scroll.horizontalNormalizedPosition - targetH) < 0.001f)  
				LerpH = false;
		}
		// Vertical snapping reads the same points array as horizontal, so both axes target the
		// same normalized value.
		if (LerpV)
		{
			scroll.verticalNormalizedPosition = Mathf.Lerp (scroll.verticalNormalizedPosition, targetV, snapSpeed * Time.deltaTime);

			for (int i = 0; i < pageCount; i++)
			{
				if(i == currentElement)
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * activeElementScale, snapSpeed * Time.deltaTime);
				else
					elements[i].transform.localScale = Vector3.Lerp(elements[i].transform.localScale, Vector3.one * inactiveElementScale, snapSpeed * Time.deltaTime);
			}

			// Stop
			if (Mathf.Abs(scroll.verticalNormalizedPosition - targetV) < 0.001f)  
				LerpV = false;
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		// There is nothing to snap to before setPositions has run.
		if (points == null || pageCount == 0)
			return;

		// Get closest and jump to it
		currentElement = FindNearest(scroll.horizontalNormalizedPosition, points);

		// A drag that ends on its starting page counts as a fling only when its speed exceeds
		// inertiaCutoffMagnitude; comparing squared values avoids a square root.
		if(currentElement == dragStartNearest)
		{
			// Going up
			if(scroll.velocity.sqrMagnitude > inertiaCutoffMagnitude * inertiaCutoffMagnitude)
			{
				// Example: starting page 2 with velocity (-500, 0) and cutoff 200 moves to page 3.
				if(scroll.velocity.x < 0)
				{
					currentElement = dragStartNearest + 1;

				}
				else if(scroll.velocity.x > 1)
				{
					currentElement = dragStartNearest - 1;

				}
				// Keeps a fling from the first or last page inside the points array.
				currentElement = Mathf.Clamp(currentElement, 0, points.Length - 1);
			}
		}

		if (scroll.horizontal && snapInH) 
		{
			targetH = points[currentElement];
			LerpH = true;
		}

		if (scroll.vertical && snapInV) 
		{
			targetV = points[currentElement];
			LerpV = true;
		}

		elements[currentElement].SetSelected();
		
		CheckPages();

		// When neither axis eases, Update will not rescale, so the final scales are applied at
		// once.
		if (!LerpH && !LerpV) 
		{
			RescaleElements ();
		}

		// Lets the next drag capture a fresh starting page.
		dragInit = true;
	}

    /// <summary>
    /// Instant jump used for the initial selection: it sets the position and scales directly,
    /// without easing.
    /// </summary>
    private void GotoTarget(int target)
    {
		currentElement = target;
		
        if (snapInH)
        {
			scroll.horizontalNormalizedPosition = points[currentElement];
        }

        if (snapInV)
        {
			scroll.verticalNormalizedPosition = points[currentElement];
        }

		RescaleElements ();
		
		CheckPages();
    }

	/// <summary>
	/// Eased counterpart of GotoTarget, chosen by level type; it does nothing if no page has that
	/// type.
	/// </summary>
	public void GotoLevel(LevelType levelType)
	{
		for(int i = 0; i < pageCount; i++)
		{
			if(elements[i].GetComponent<ScrollElement>().levelType == levelType)
			{
				currentElement = i;

				if (snapInH) 
				{
					targetH = points[currentElement];
					LerpH = true;
				}
				
				if (snapInV) 
				{
					targetV = points[currentElement];
					LerpV = true;
				}
				
				elements[currentElement].SetSelected();
				
				CheckPages();
				
				if (!LerpH && !LerpV) 
				{
					RescaleElements ();
				}
				
				dragInit = true;
				break;
			}
		}
	}

	void RescaleElements()
	{
		for (int i = 0; i < pageCount; i++)
		{
			if(i == currentElement)
				elements[i].transform.localScale = Vector3.one * activeElementScale;
			else
				elements[i].transform.localScale = Vector3.one * inactiveElementScale;
		}
	}

	/// <summary>
	/// Any drag cancels a running snap so the user's movement takes over.
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
		if (dragInit && points != null)
		{
			dragStartNearest = FindNearest(scroll.horizontalNormalizedPosition, points);
			dragInit = false;
		}
		
		LerpH = false;
		LerpV = false;
	}

	void CheckPages()
	{
		if (pagination)
		{
			// Toggle i is on only when i equals currentElement; every pagination child needs a
			// Toggle component.
			for (int i = 0; i < pagination.transform.childCount; i++)
			{
				pagination.transform.GetChild(i).GetComponent<Toggle>().isOn = currentElement == i;
			}
		}
	}

	/// <summary>
	/// Linear search for the index closest to f. Ties keep the lower index, and an empty array
	/// returns 0.
	/// </summary>
	int FindNearest(float f, float[] array)
	{
		float distance = Mathf.Infinity;
		int output = 0;
		for (int index = 0; index < array.Length; index++)
		{
			if (Mathf.Abs(array[index] - f) < distance)
			{
				distance = Mathf.Abs(array[index] - f);
				output = index;
			}
		}
		return output;
	}
}
