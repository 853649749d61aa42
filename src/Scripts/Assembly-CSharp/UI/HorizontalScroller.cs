/*
 * Tracks a horizontal scroll offset driven by pointer drags, plus optional timed animation and
 * inertia, and reports every change through OnChangeCallback. Drag handlers add each step's local
 * x movement to the offset and record momentum in units per second. Update runs animation or
 * inertia only while no drag is active. When a drag or pointer release ends, or inertia slows,
 * momentum below SnapThreshold is cleared and snapbackCallback fires so an owner can snap to a
 * position.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HorizontalScroller : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public bool UseInertia = false;

	private Vector3 lastTouch;
	private float lastTouchTime;

	private float currentOffset;

	protected float CurrentOffset
	{
		get
		{
			return this.currentOffset;
		}
	}

	/// <summary>
	/// While an animation is running this reports its target rather than the current offset, so
	/// callers can chain moves from where the scroller will end up.
	/// </summary>
	protected float DestinationOffset
	{
		get
		{
			if (this.isAnimating)
			{
				return this.animationDestination;
			}
			else
			{
				return this.currentOffset;
			}
		}
	}

	protected float AnimationDuration
	{
		get
		{
			return this.animationDuration;
		}
	}

	protected System.Action<float> OnChangeCallback;

	protected bool IsDragging
	{
		get
		{
			return this.isDragging;
		}
	}

	private bool isDragging;
	private bool isAnimating;
	private float animationDestination;
	private float animationDuration;

	public float momentum
	{
		get;
		private set;
	}

	public Action snapbackCallback;

	private const float SnapThreshold = 200;

	// Use this for initialization
	public void Start()
	{
		this.currentOffset = 0;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.isDragging = true;
		this.momentum = 0;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		this.isDragging = false;
		this.CheckForIndexSnap();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		this.isDragging = true;
		this.lastTouch = this.transform.InverseTransformPoint(eventData.position);
		this.lastTouchTime = Time.realtimeSinceStartup;
		this.momentum = 0;

		this.isDragging = true;
	}

	public virtual void OnDrag(PointerEventData eventData)
	{
		this.isDragging = true;
		var offsetTouch = this.transform.InverseTransformPoint(eventData.position);
		float dragAmount = offsetTouch.x - this.lastTouch.x;

		// Velocity of the last drag step: moving 30 units over 0.05 s gives momentum 600, which
		// OnPointerUp and OnEndDrag then compare against SnapThreshold.
		this.momentum = dragAmount / (Time.realtimeSinceStartup - this.lastTouchTime);
		this.lastTouch = offsetTouch;
		this.lastTouchTime = Time.realtimeSinceStartup;

		this.currentOffset += dragAmount;

		if (this.OnChangeCallback != null)
		{
			this.OnChangeCallback(this.currentOffset);
		}
	}

	public virtual void OnEndDrag(PointerEventData eventData)
	{
		this.isDragging = false;
		this.CheckForIndexSnap();
	}

	public void AdjustOffset(float delta)
	{
		this.currentOffset += delta;

		if (this.OnChangeCallback != null)
		{
			this.OnChangeCallback(this.currentOffset);
		}
	}

	public void SetOffset(float offset)
	{
		this.currentOffset = offset;

		if (this.OnChangeCallback != null)
		{
			this.OnChangeCallback(this.currentOffset);
		}
	}

	public void SetOffsetAnimated(float offset, float duration)
	{
		this.isAnimating = true;
		this.momentum = 0;

		this.animationDuration = duration;
		this.animationDestination = offset;
	}

	// Update is called once per frame
	public virtual void Update()
	{
		if (!this.isDragging)
		{
			if (this.isAnimating)
			{
				// If this frame covers the remaining time, jump to the destination and stop.
				// Otherwise lerp by the fraction of remaining time used, which gives linear
				// motion: going from 0 to 100 with 0.5 s left and a 0.1 s frame gives 20, then 40
				// on the next frame with 0.4 s left.
				if (Time.deltaTime > this.animationDuration)
				{
					this.SetOffset(this.animationDestination);
					this.animationDuration = 0;
					this.isAnimating = false;
				}
				else
				{
					this.SetOffset(Mathf.Lerp(this.currentOffset, this.animationDestination, Time.deltaTime / this.animationDuration));
					this.animationDuration -= Time.deltaTime;
				}
			}
			else
			{
				// Inertia decays to a quarter per second, so 800 becomes 200 after 1 s, and stops
				// below 100. With a snapbackCallback set, it ends sooner, once momentum drops
				// under 200.
				if (this.UseInertia && Mathf.Abs(this.momentum) > 100)
				{
					this.AdjustOffset(this.momentum * Time.deltaTime);
					this.momentum = (this.momentum * Mathf.Pow(0.25f, Time.deltaTime));

					this.CheckForIndexSnap();
				}
			}
		}
	}

	private void CheckForIndexSnap()
	{
		// Can't snap without a callback
		if (this.snapbackCallback == null)
		{
			return;
		}

		if (Mathf.Abs(this.momentum) < HorizontalScroller.SnapThreshold)
		{
			this.momentum = 0;
			this.snapbackCallback();
		}
	}
}
