using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public delegate void EndSliderDragEventHandler(float value);

/// <summary>
/// Sits on a slider and tells BeginDrag and EndDrag, with the slider's value, when the user starts
/// and stops dragging it.
/// </summary>
public class SliderListenerScript : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public event EndSliderDragEventHandler BeginDrag;
    public event EndSliderDragEventHandler EndDrag;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (BeginDrag != null)
        {
            BeginDrag(GetComponent<Slider>().value);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (EndDrag != null)
        {
            EndDrag(GetComponent<Slider>().value);
        }
    }
}
