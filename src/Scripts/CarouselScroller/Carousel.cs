/*
 * Lays out CarouselCell items in a row on top of HorizontalScroller. One cell step of scroll
 * offset equals width / numberOfVisualElements, giving a fractional visual index. Init builds the
 * cells and hooks OnScroll, so each offset change runs UpdateUI to position, scale, fade and order
 * the cells and to report selection changes. With at least numberOfVisualElements cells the row
 * wraps, so indices are taken modulo the item count; otherwise the offset is held between the
 * first and last cell.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class Carousel : HorizontalScroller, IPointerClickHandler {
	public int numberOfVisualElements;

	public CarouselCell baseCell;

	private Action<int> OnSelectedChanged;

	bool wrapAround;
	float visualIndex = 0;
	int selectedIndex = 0;
	private List<CarouselCell> items;
	int numItems;
	float width;

	public float shrunkSize;

	/// <summary>
	/// createFunc gets the template cell and an index and returns the new cell. At least one cell
	/// is needed because items[0] is selected directly. Calling again destroys the previous cells
	/// first.
	/// </summary>
	public void Init(Func<CarouselCell, int, CarouselCell> createFunc, int cells, Action<int> _onSelectedChanged) {
		OnSelectedChanged = _onSelectedChanged;

		selectedIndex = 0;
		visualIndex = 0;
		wrapAround = cells >= numberOfVisualElements;

		if(items != null) {
			CleanUp();
			foreach(CarouselCell cell in items) {
				Destroy(cell.gameObject);
			}
		}

		items = new List<CarouselCell>();
		for(int i = 0; i < cells; i++) {
			CarouselCell cell = createFunc(baseCell, i);
			cell.transform.SetParent (gameObject.transform, false);
			items.Add(cell);
		}

		numItems = items.Count;

		baseCell.gameObject.SetActive (false);

		UpdateUI();
		// UpdateUI only fires selection events on a change, and selectedIndex starts at 0, so the
		// first cell is selected explicitly.
		items [0].OnCellSelected();

		this.OnChangeCallback = OnScroll;
	}

	public void CleanUp() {
		foreach(CarouselCell cell in items) {
			cell.CleanUp();
		}
	}

	void UpdateUI() {
		if(!wrapAround) {
			// Without wrap-around, an index more than 0.01 outside 0..numItems-1 snaps the offset
			// back to the nearest end cell.
			if(visualIndex < -0.01) {
				SetOffset(0 * width / numberOfVisualElements);
			}
			if(visualIndex > numItems - 1 + 0.01) {
				SetOffset(-(numItems - 1) * width / numberOfVisualElements);
			}
		}

		// Rounding picks the cell nearest the centre; for example, visualIndex 2.6 selects 3.
		int newSelectedIndex = (int)Mathf.Round(visualIndex);
		if(selectedIndex != newSelectedIndex) {
			// Selection Change
			int oldIndex = selectedIndex;
			selectedIndex = newSelectedIndex;
			// Notify the page
			if(OnSelectedChanged != null) {
				// The double modulo maps negative wrapped indices into range: with 6 items, -1
				// becomes (-1 % 6 + 6) % 6 = 5.
				OnSelectedChanged((selectedIndex % numItems + numItems) % numItems);
			}
			// Update interactable states
			items[(selectedIndex % numItems + numItems) % numItems].OnCellSelected();
			items[(oldIndex % numItems + numItems) % numItems].OnCellDeselected();
		}

		Vector3[] corners = new Vector3[4];
		GetComponent<RectTransform>().GetLocalCorners(corners);
		width = corners[2].x - corners[0].x;

		var distFromCenter = new List<Tuple<int, float>>();

		for(int i = 0; i < numItems; i++) {
			int index = i;
			// Position each item
			if(wrapAround) {
				// When wrapping around, find a single copy of the item and use that
				while(index > visualIndex + numItems / 2f) {
					index -= numItems;
				}
				while(index < visualIndex - numItems / 2f) {
					index += numItems;
				}
			}

			CarouselCell item = items[i];
			float center = numberOfVisualElements / 2f;
			// Maps the visible window to 0..1 with visualIndex at 0.5. With 5 visual elements and
			// visualIndex 0, index 2 gives 0.9 and index 3 gives 1.1, which is off screen.
			float pos = (index - visualIndex + numberOfVisualElements / 2f) / numberOfVisualElements;
			if(0 < pos && pos < 1) {
				// Item is on screen
				item.gameObject.SetActive(true);

				Vector3 itemPos = item.transform.localPosition;
				// The inner lerp keeps cells between 10% and 90% of the width, so pos 0.5 lands at
				// the centre.
				itemPos.x = Mathf.Lerp(corners[0].x, corners[2].x, Mathf.Lerp(0.1f, 0.9f, pos));
				itemPos.y = baseCell.transform.localPosition.y;
				item.transform.localPosition = itemPos;

				// Only the cell at the selected index keeps an opaque outline colour.
				bool show = (index == selectedIndex);
				if(item.GetComponent<Outline>() != null) {
					Color col = item.GetComponent<Outline>().effectColor; col.a = (show ? 1 : 0);
					item.GetComponent<Outline>().effectColor = col;
				}

				distFromCenter.Add(new Tuple<int, float>(i, Math.Abs(pos - 0.5f)));

				// Scalings
				float scale = 1;
				// Full size between 0.4 and 0.6, shrinking linearly to shrunkSize at each edge;
				// pos 0.2 gives the midpoint between shrunkSize and 1.
				if(pos < 0.4) {
					scale = Mathf.Lerp(shrunkSize, 1, Mathf.InverseLerp(0f, 0.4f, pos));
				}
				if(pos > 0.6) {
					scale = Mathf.Lerp(1, shrunkSize, Mathf.InverseLerp(0.6f, 1f, pos));
				}
				item.transform.localScale = new Vector3(scale, scale, 1);

				// Fade at edge
				float alpha = 1;
				// Fades over the outer tenth on each side; pos 0.05 gives alpha 0.5.
				if(pos < 0.1f) {
					alpha = pos * 10f;
				} else if(pos > 0.9f) {
					alpha = (1 - pos) * 10;
				}
				item.canvas.alpha = alpha;
			} else {
                // Off screen
                distFromCenter.Add(new Tuple<int, float>(i, 1000));
				// Off-screen cells were given distance 1000, so they sort after every visible
				// cell.
				item.gameObject.SetActive(false);
			}

            // Reset the sort order for UI cascading
            distFromCenter.Sort((Tuple<int, float> a, Tuple<int, float> b) => {
                return a.Item2.CompareTo(b.Item2);
            });
            // Sorted nearest first, then each is moved to first sibling. The farthest cell ends
            // first and is drawn underneath, and the centre cell ends last and is drawn on top.
            foreach(Tuple<int, float> itemAndDist in distFromCenter) {
                items[itemAndDist.Item1].transform.SetAsFirstSibling();
            }
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		// Get the released item
		if(eventData.dragging) {
			return;
		}

		foreach(GameObject hovered in eventData.hovered) {
			CarouselCell cell = hovered.GetComponent<CarouselCell>();
			if(cell != null) {
				int cellIndex = items.IndexOf(cell);
				if(cellIndex != selectedIndex) {
					AnimateToIndex(cellIndex);
					return; // Only use the first cell
				}
			}
		}
	}
		
	public void SelectLeft() {
		// Steps from the destination offset rather than the current one, so repeated taps during
		// an animation keep advancing. This local variable holds only the target, not the
		// selectedIndex field.
		int selectedIndex = (int)Mathf.Round(-DestinationOffset / width * numberOfVisualElements - 1);
		SetOffsetAnimated(-selectedIndex * width / numberOfVisualElements, AnimationDuration + 0.125f);
	}

	public void SelectRight() {
		int selectedIndex = (int)Mathf.Round(-DestinationOffset / width * numberOfVisualElements + 1);
		SetOffsetAnimated(-selectedIndex * width / numberOfVisualElements, AnimationDuration + 0.125f);
	}

	public void SnapToIndex(int index)
	{
		SetOffset(-index * width / numberOfVisualElements);
	}

    // The carousel is loopable, there are many copies of an index. Find the visual index closest to the current visual index
    static float findNearestVisualIndex(float itemIndex, float currentVisualIndex, int numberOfItems) {
        // Tries the copy in the lap below currentVisualIndex, plus the copies one lap above and
        // one lap below it, and keeps the nearest. For item 9 at index 3 with 10 items, the base
        // is 0 and the candidates are 19, 9 and -1, at distances 16, 6 and 4, so the result is -1.
        int baseIndex = numberOfItems * Mathf.FloorToInt(currentVisualIndex / numberOfItems);
        float results = baseIndex + itemIndex + numberOfItems;
        if(Mathf.Abs(currentVisualIndex - results) > Mathf.Abs(currentVisualIndex - (baseIndex + itemIndex))) {
            results = baseIndex + itemIndex;
        }
        if(Mathf.Abs(currentVisualIndex - results) > Mathf.Abs(currentVisualIndex - (baseIndex + itemIndex - numberOfItems))) {
            results = baseIndex + itemIndex - numberOfItems;
        }
        return results;
    }

    void testFindNearestVisualIndex(float itemIndex, float currentVisualIndex, int numberOfItems, float expected) {
        float toggleResult = findNearestVisualIndex(itemIndex, currentVisualIndex, numberOfItems);
        if(Mathf.Abs(toggleResult - expected) < 0.001) {
            UnityEngine.Debug.LogWarning("PASSED: findNearestVisualIndex(" + itemIndex + ", " + currentVisualIndex + ", " + numberOfItems + ") = " + expected);
        } else {
            UnityEngine.Debug.LogError("FAILED: findNearestVisualIndex(" + itemIndex + ", " + currentVisualIndex + ", " + numberOfItems + ") != " + expected + "( got: " + toggleResult + ")");
        }
    }

    void testFindNearestVisualIndices() {
        testFindNearestVisualIndex(3, -21, 10, -17);
        testFindNearestVisualIndex(3, -11, 10, -7);
        testFindNearestVisualIndex(3, -1, 10, 3);
        testFindNearestVisualIndex(3, 9, 10, 13);
        testFindNearestVisualIndex(3, 19, 10, 23);
        testFindNearestVisualIndex(3, 29, 10, 33);
        testFindNearestVisualIndex(5, -24, 10, -25);
        testFindNearestVisualIndex(5, -14, 10, -15);
        testFindNearestVisualIndex(5, -4, 10, -5);
        testFindNearestVisualIndex(5, 6, 10, 5);
        testFindNearestVisualIndex(5, 16, 10, 15);
        testFindNearestVisualIndex(5, 26, 10, 25);
        testFindNearestVisualIndex(9, -27, 10, -31);
        testFindNearestVisualIndex(9, -17, 10, -21);
        testFindNearestVisualIndex(9, -7, 10, -11);
        testFindNearestVisualIndex(9, 3, 10, -1);
        testFindNearestVisualIndex(9, 13, 10, 9);
        testFindNearestVisualIndex(9, 23, 10, 19);
        testFindNearestVisualIndex(3, -22, 10, -17);
        testFindNearestVisualIndex(3, -12, 10, -7);
        testFindNearestVisualIndex(3, -2, 10, 3);
        testFindNearestVisualIndex(3, 8, 10, 13);
        testFindNearestVisualIndex(3, 18, 10, 23);
        testFindNearestVisualIndex(3, 28, 10, 33);
    }

    public void AnimateToIndex(int itemIndex) {
        int numSpaces = itemIndex;
        if(wrapAround) {
            // Roll-over
            numSpaces = (int)Mathf.Round(findNearestVisualIndex(itemIndex, visualIndex, items.Count));
        }

        SetOffsetAnimated(-numSpaces * width / numberOfVisualElements, AnimationDuration + 0.125f);
	}
	public void OnScroll(float offset) {
		// An offset of -width / numberOfVisualElements corresponds to visualIndex 1.
		visualIndex = -offset / width * numberOfVisualElements;
		UpdateUI();
	}
	public void SetSnapToIndices() {
		// On snapback, rounds the index the scroller is heading for and animates there over 0.4
		// seconds.
		snapbackCallback = () => {
			float curVisualIndex = -DestinationOffset / width * numberOfVisualElements;
			int numSpaces = (int)Mathf.Round(curVisualIndex);
			SetOffsetAnimated(-numSpaces * width / numberOfVisualElements, 0.4f);
		};
	}
}
