// Part of the plain Unity stand-in (see Objects.cs): events, uGUI controls and TextMesh Pro's text and
// dropdown, as far as the scripts use them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    /// <summary>
    /// Each event class keeps its listeners in UnityEventBase and calls them through InvokeAll, and
    /// the controls raise onValueChanged from their property setters; the dropdown's Show wires
    /// each generated item's Toggle back into its own value setter.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners run in the order they were added; one that throws is logged and the rest still run.</summary>
    public abstract class UnityEventBase
    {
        readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate listener) => listeners.Add(listener);

        protected void Remove(Delegate listener) => listeners.Remove(listener);

        protected void InvokeAll(Action<Delegate> call)
        {
            foreach (Delegate listener in listeners.ToList())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        public bool fillClockwise { get; set; } = true;
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>The value stays within min..max, whole when wholeNumbers is set; listeners hear only of a change.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float current, min, max = 1;
        bool whole;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get { return min; } set { min = value; Set(current); } }
        public float maxValue { get { return max; } set { max = value; Set(current); } }
        public bool wholeNumbers { get { return whole; } set { whole = value; Set(current); } }
        public float value { get { return current; } set { Set(value); } }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole)
                v = Mathf.Round(v);
            if (v == current)
                return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>
    /// Setting value shows the option in the caption and tells the listeners of a change; Show makes
    /// one item a option from the template, named "Item i: text", and picking one sets the value.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        int current;
        GameObject list;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public RectTransform template { get; set; }
        public TMP_Text itemText { get; set; }
        public Image itemImage { get; set; }

        public int value
        {
            get { return current; }
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == current)
                    return;
                current = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void RefreshShownValue()
        {
            OptionData shown = current < options.Count ? options[current] : new OptionData("", null);
            if (captionText != null)
                captionText.text = shown.text;
            if (captionImage != null)
                captionImage.sprite = shown.image;
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> added)
        {
            options.AddRange(added);
            RefreshShownValue();
        }

        public void AddOptions(List<string> added) => AddOptions(added.Select(t => new OptionData(t, null)).ToList());

        /// <summary>
        /// Show opens even when interactable is false, unlike TMP_Dropdown, which returns early for
        /// a non-interactable dropdown; it also adds no blocker object over the rest of the screen.
        /// </summary>
        public void Show()
        {
            if (list != null || template == null)
                return;
            list = Engine.Instantiate(template.gameObject, out var listMap);
            list.name = "Dropdown List";
            list.transform.SetParent(transform, false);
            Toggle itemTemplate = list.GetComponentInChildren<Toggle>(true);
            itemTemplate.gameObject.SetActive(false);
            for (int i = 0; i < options.Count; i++)
            {
                GameObject item = Engine.Instantiate(itemTemplate.gameObject, out var itemMap);
                item.name = "Item " + i + ": " + options[i].text;
                item.transform.SetParent(itemTemplate.transform.parent, false);
                if (itemText != null)
                    ((TMP_Text)itemMap[listMap[itemText]]).text = options[i].text;
                if (itemImage != null)
                    ((Image)itemMap[listMap[itemImage]]).sprite = options[i].image;
                Toggle toggle = item.GetComponent<Toggle>();
                toggle.isOn = i == current;
                int picked = i;
                toggle.onValueChanged.AddListener(on =>
                {
                    value = picked;
                    Hide();
                });
                item.SetActive(true);
            }
            list.SetActive(true);
        }

        /// <summary>
        /// Hide destroys the list at once, unlike TMP_Dropdown, which fades the list out and
        /// destroys it after a short delay.
        /// </summary>
        public void Hide()
        {
            if (list != null)
                Destroy(list);
            list = null;
        }
    }
}
