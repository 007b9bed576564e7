/*
 * Slider that also raises onDragged after the base handling of pointer drags, pointer presses and
 * move navigation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ExtSlider : Slider {

	private ExtSliderEvent m_OnDragged;

	[System.Serializable]
	public class ExtSliderEvent : UnityEvent { };

	/// <summary>
	/// The event is made here, so onDragged is only null if null is assigned.
	/// </summary>
	protected ExtSlider()
	{
		m_OnDragged = new ExtSliderEvent();

	}

	public ExtSliderEvent onDragged
	{
		get { return m_OnDragged; }
		set { m_OnDragged = value; }
	}

	public override void OnDrag(PointerEventData eventData)
	{

		base.OnDrag(eventData);

		// If UnityEvent exists
		if (onDragged != null) {
			
			// Invoke slider event
			onDragged.Invoke();
		}		

	}
	
	/// <summary>
	/// OnMove handles keyboard or gamepad navigation, which can step the value too.
	/// </summary>
	public override void OnMove(AxisEventData eventData)
	{
		
		base.OnMove(eventData);
		
		// If UnityEvent exists
		if (onDragged != null) {
			
			// Invoke slider event
			onDragged.Invoke();
		}		
		
	}
	
	public override void OnPointerDown(PointerEventData eventData)
	{
		
		base.OnPointerDown(eventData);
		
		// If UnityEvent exists
		if (onDragged != null) {
			
			// Invoke slider event
			onDragged.Invoke();
		}		
		
	}


}
