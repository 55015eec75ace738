// Stand-in for UnityEngine.UI: widgets hold their values and raise their events as Unity's do.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        /// <summary>
        /// A fill amount outside 0 to 1 is kept as given in this stub, unlike Unity, which clamps
        /// it to that range.
        /// </summary>
        public float fillAmount { get; set; } = 1f;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }

        public Sprite pressedSprite { get; set; }

        public Sprite selectedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public Image image { get; set; }

        public SpriteState spriteState { get; set; }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Slider : Selectable
    {
        private float _value;

        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => _value;
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (clamped == _value)
                    return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp(input, minValue, maxValue);

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
    }

    public class Toggle : Selectable
    {
        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (value == _isOn)
                    return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => _isOn = value;

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public class Dropdown : Selectable
    {
        private int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public int value
        {
            get => _value;
            set
            {
                // With no options, this stub still clamps the index to 0 and raises the event if
                // the index moves. Unity returns without any change in that case.
                var clamped = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (clamped == _value)
                    return;
                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);

        /// <summary>
        /// Clearing leaves the selected index as it was in this stub, unlike Unity, which also
        /// resets it to 0.
        /// </summary>
        public void ClearOptions() => options.Clear();

        public void SetValueWithoutNotify(int input) => _value = Mathf.Clamp(input, 0, Math.Max(0, options.Count - 1));

        [Serializable]
        public class OptionData
        {
            public OptionData(string text) => this.text = text;

            public string text { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }
    }

    public class InputField : Selectable
    {
        private string _text = string.Empty;

        public string text
        {
            get => _text;
            set
            {
                if (value == _text)
                    return;
                _text = value ?? string.Empty;
                onValueChanged.Invoke(_text);
            }
        }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public void SetTextWithoutNotify(string input) => _text = input ?? string.Empty;

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public class Sprite : Object
    {
    }
}
