// Stand-in for Unity's UI (UnityEngine.UI), events (UnityEngine.Events) and event system
// (UnityEngine.EventSystems): the widgets hold their values and raise their events when the
// stand-in player presses, types, slides or toggles them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase { }

	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> mListeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => mListeners.Add(call);
		public void Invoke() { foreach (var l in mListeners.ToList()) l(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => mListeners.Add(call);
		public void Invoke(T0 arg) { foreach (var l in mListeners.ToList()) l(arg); }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }
	public class PointerEventData : BaseEventData { }

	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class UIBehaviour : MonoBehaviour { }

	/// <summary>One for the whole program: the selection that a pressed button sets.</summary>
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; } = new EventSystem();
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
		/// <summary>
		/// Always false in this stub, so the pointer never counts as over the UI; Unity's
		/// EventSystem answers by raycasting the pointer against the UI.
		/// </summary>
		public bool IsPointerOverGameObject() => false;
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		/// <summary>
		/// The Image on this same object in this stub; Unity's Selectable gives its target graphic
		/// cast to Image instead.
		/// </summary>
		public Image image => GetComponent<Image>();
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		private float mValue;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float value
		{
			get => mValue;
			set
			{
				float v = Mathf.Clamp01(value);
				if (v == mValue) return;
				mValue = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		private bool mIsOn;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn
		{
			get => mIsOn;
			set { if (mIsOn == value) return; mIsOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		private string mText = "";
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public string text
		{
			get => mText;
			// Setting the text raises no event in this stub, which has no onValueChanged; Unity's
			// InputField raises onValueChanged whenever its text changes.
			set
			{
				string v = value ?? "";
				if (v == mText) return;
				mText = v;
			}
		}
	}
}

namespace Spine.Unity
{
	/// <summary>Stand-in for Spine's animation runtime component: holds what is set on it.</summary>
	public class SkeletonAnimation : UnityEngine.MonoBehaviour
	{
		public bool loop { get; set; }
		public string AnimationName { get; set; }
		public float timeScale { get; set; } = 1;
	}
}
