// Stand-in for SharpDX.Toolkit (not served by any registry): a plain stand-in renderer with no
// GPU; it records state and counts draws.
using System.Collections.Generic;

namespace SharpDX.Toolkit.Graphics
{
    /// <summary>
    /// A shader effect with one technique of one pass; its parameters are plain properties of the
    /// derived effect.
    /// </summary>
    public class Effect : Component
    {
        protected Effect(GraphicsDevice device)
        {
            GraphicsDevice = device;
            CurrentTechnique = new EffectTechnique(new EffectPass(this));
        }

        internal GraphicsDevice GraphicsDevice { get; }

        public EffectTechnique CurrentTechnique { get; }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(params EffectPass[] passes)
        {
            Passes = passes;
        }

        public IReadOnlyList<EffectPass> Passes { get; }
    }

    public sealed class EffectPass
    {
        private readonly Effect effect;

        internal EffectPass(Effect effect)
        {
            this.effect = effect;
        }

        /// <summary>
        /// Makes the pass's effect the device's <see cref="GraphicsDevice.CurrentEffect"/>, so the
        /// next draws use it.
        /// </summary>
        public void Apply()
        {
            effect.GraphicsDevice.CurrentEffect = effect;
        }
    }
}
