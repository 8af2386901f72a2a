// Stand-in for UnityEngine.UI (uGUI): components that keep what is set on them; Button/Slider events are real.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        protected Material m_Material;
        public Color color = Color.white;
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        public Sprite sprite;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = System.Math.Clamp(value, 0f, 1f); } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        Graphic m_TargetGraphic;
        public bool interactable = true;
        public Graphic targetGraphic
        {
            get { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// Clones keep runtime listeners here; Unity's Instantiate copies only serialized
        /// persistent listeners, not AddListener ones.
        /// </summary>
        protected internal override void OnCloned(Dictionary<Object, Object> map)
        {
            base.OnCloned(map);
            var e = new ButtonClickedEvent();
            e.CopyFrom(onClick);
            onClick = e;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        float m_Value, m_MaxValue = 1f;

        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float _input)
        {
            // The range starts at 0 here; Unity's Slider clamps to minValue..maxValue and rounds
            // when wholeNumbers is set.
            float v = System.Math.Clamp(_input, System.Math.Min(0f, m_MaxValue), System.Math.Max(0f, m_MaxValue));
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }

        protected internal override void OnCloned(Dictionary<Object, Object> map)
        {
            base.OnCloned(map);
            var e = new SliderEvent();
            e.CopyFrom(onValueChanged);
            onValueChanged = e;
        }
    }
}
