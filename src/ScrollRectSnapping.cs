/*
 * Turns a horizontal ScrollRect into a snapping carousel that enlarges the selected child. Init
 * collects the content children and starts a coroutine that waits one fixed update, measures the
 * layout into normalized offset and step, reapplies the selection and only then enables the
 * component. Start disables it so Update cannot run before that measurement. OnBeginDrag and
 * OnEndDrag have to be called by drag events. After a drag ends and horizontal velocity drops
 * below minSpeedToSnap, Update picks the nearest element, selects it, calls onSelect on a change,
 * and eases the scroll position toward it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ScrollRectSnapping : MonoBehaviour {
	public delegate void OnSelect(int selected);

	public OnSelect onSelect;

	[HideInInspector]
	public int selected;
	public float scaleFactor = 1.1f;
	public float scaleTime = 0.7f;
	public float minSpeedToSnap;
	public float snapTime;
	public iTween.EaseType snapEaseType;

	private ScrollRect scrollRect;
	private bool dragging;
	private bool wasDragging;
	
	private float offset;
	private float step;

	private GameObject [] elements;

	public GameObject selectedObject { get { return elements[selected]; } }
	public int count { get { return elements.Length; } }

	void Start() {
		enabled = false;
	}

	IEnumerator LateUpdateImpl() {
		yield return new WaitForFixedUpdate();

		RectTransform firstElement = elements[0].GetComponent<RectTransform>();
		// With a single element the first is reused, giving a distance of 0 and so a step of 0.
		RectTransform secondElement = elements[elements.Length > 1 ? 1 : 0].GetComponent<RectTransform>();
		RectTransform lastElement = elements[elements.Length-1].GetComponent<RectTransform>();
		float elementSize = firstElement.rect.width;// required X size
		float elementsDistance = Mathf.Abs(secondElement.localPosition.x-firstElement.localPosition.x);// horizontal distance between elements

		float distance = lastElement.localPosition.x-firstElement.localPosition.x+elementSize;
		// Example: width 100, first at x 0, last at x 400, spacing 100 gives distance 500, offset
		// 0.1 and step 0.2, so index 2 targets 0.5.
		offset = elementSize*0.5f/distance;
		step = elementsDistance/distance;

		Select(selected);

		enabled = true;
	}

	public void Init() {
		scrollRect = GetComponent<ScrollRect>();

		List<GameObject> list = new List<GameObject>();

		for (int i = 0; i < scrollRect.content.childCount; i++) {
			if (scrollRect.content.GetChild(i).gameObject != null) {
				list.Add(scrollRect.content.GetChild(i).gameObject);
			}
		}

		elements = list.ToArray();

		StartCoroutine(LateUpdateImpl());
	}

	public void Deselect(int index) {
		iTween.ScaleTo (elements[index], Vector3.one, scaleTime);
	}

	public void Select(int index) {	
		// The previous element shrinks first; reselecting the same index shrinks it and then grows
		// it again.
		Deselect (selected);
		
		selected = index;

		iTween.ScaleTo (elements[selected], Vector3.one*scaleFactor, scaleTime);
	}

	public void Select(GameObject obj) {
		for (int i = 0; i < elements.Length; i++) {
			if (elements[i] == obj) {
				Select(i);
				break;
			}
		}
	}

	void Update() {
		if (dragging) return;

		if (Mathf.Abs(scrollRect.velocity.x) < minSpeedToSnap) {
			if (wasDragging) {		
				wasDragging = false;

				int closest = 0;
	
				Vector3 pos = elements[0].transform.position;

				float distance = float.MaxValue;

				for (int i = 0; i < elements.Length; i++) {

					pos = elements[i].transform.position;
					float d = Vector3.Distance(pos, scrollRect.transform.position);

					if (pos.x+offset*0.5f > scrollRect.transform.position.x) {
						// Halving d favours elements lying in the direction the content is moving,
						// so a fling lands ahead rather than behind.
						if (scrollRect.velocity.x < 0) d *= 0.5f;
					}
					if (pos.x-offset*0.5f < scrollRect.transform.position.x) {
						if (scrollRect.velocity.x > 0) d *= 0.5f;
					}

					if (d < distance) {
						distance = d;
						closest = i;
					}
				}

				if (selected != closest) {
					Select(closest);

					if (onSelect != null) {
						onSelect(selected);
					}
				}
			} 

			// Runs every frame while slow, not only right after a drag, so the view keeps easing
			// toward selected*step+offset.
			scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, selected*step+offset, Time.deltaTime*3);
		}
	}

	void OnSnapUpdate(float value) {
		scrollRect.horizontalNormalizedPosition = value;
	}

	public void OnBeginDrag() {
		// Removes any running iTween on this object so a tween does not fight the drag.
		Destroy(GetComponent<iTween>());

		dragging = true;
	}

	public void OnEndDrag() {
		dragging = false;
		// Marks that a drag has ended, so Update picks a new selection only once per drag.
		wasDragging = true;
	}

}
