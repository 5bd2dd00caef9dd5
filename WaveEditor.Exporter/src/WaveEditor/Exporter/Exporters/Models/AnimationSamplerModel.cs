/*
 * Groups an animation sampler's interpolation mode and count with its input and output accessors.
 */
using glTFLoader.Schema;

namespace WaveEditor.Exporter.Exporters.Models
{
    public class AnimationSamplerModel
    {
        public AnimationSampler.InterpolationEnum Interpolation;
        public int Count;

        public AccessorModel Input;
        public AccessorModel Output;
    }
}
