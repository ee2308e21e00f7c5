// Stand-in for Unity's render pipeline types (UnityEngine.Rendering and HDRP) that TolerableFog reads
// and writes: plain data holders, nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value;
        public bool overrideState;

        public VolumeParameter(T value, bool overrideState)
        {
            this.value = value;
            this.overrideState = overrideState;
        }
    }

    public class MinFloatParameter : VolumeParameter<float>
    {
        public float min;

        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) => this.min = min;
    }

    public class VolumeComponent : Object
    {
        public bool active = true;
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new();

        /// <summary>
        /// The overrides argument is ignored, and a second component of the same type is simply
        /// added. Unity sets every parameter's override state from that argument and throws if the
        /// profile already holds that type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile? sharedProfile;
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public struct LocalVolumetricFogArtistParameters
    {
        public float meanFreePath;
        public Texture? volumeMask;
        public Vector3 textureScrollingSpeed;
    }

    public class LocalVolumetricFog : MonoBehaviour
    {
        public LocalVolumetricFogArtistParameters parameters;
    }

    public class Fog : VolumeComponent
    {
        public MinFloatParameter meanFreePath = new(400f, 1f);
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        public bool affectsVolumetric = true;
        public float volumetricDimmer = 1f;
    }

    public enum FrameSettingsField
    {
        Volumetrics = 28,
    }

    public struct BitArray128
    {
        private ulong _low, _high;

        public bool this[uint index]
        {
            get => ((index < 64 ? _low >> (int)index : _high >> (int)(index - 64)) & 1UL) != 0;
            set
            {
                ulong bit = 1UL << (int)(index % 64);
                if (index < 64)
                    _low = value ? _low | bit : _low & ~bit;
                else
                    _high = value ? _high | bit : _high & ~bit;
            }
        }
    }

    public struct FrameSettingsOverrideMask
    {
        public BitArray128 mask;
    }

    public struct FrameSettings
    {
        public BitArray128 bitDatas;

        public void SetEnabled(FrameSettingsField field, bool value) => bitDatas[(uint)field] = value;

        public bool IsEnabled(FrameSettingsField field) => bitDatas[(uint)field];
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public FrameSettingsOverrideMask renderingPathCustomFrameSettingsOverrideMask;
        public FrameSettings renderingPathCustomFrameSettings;
    }
}
