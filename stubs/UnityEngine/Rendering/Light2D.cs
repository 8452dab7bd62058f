// Stand-in for UnityEngine.Rendering.Universal.Light2D (URP 2D light, Unity 6), values only: the
// light keeps its colour, intensity and point radii; nothing is lit.

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        Color _color = Color.white;
        float _intensity = 1f;
        float _pointLightOuterRadius = 1f;
        float _pointLightInnerRadius;

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public float intensity
        {
            get => _intensity;
            set => _intensity = value;
        }

        public float pointLightOuterRadius
        {
            get => _pointLightOuterRadius;
            set => _pointLightOuterRadius = value;
        }

        public float pointLightInnerRadius
        {
            get => _pointLightInnerRadius;
            set => _pointLightInnerRadius = value;
        }
    }
}
