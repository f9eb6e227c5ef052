using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace XMas
{
    /// <summary>
    /// Builds a model through MonoGame's ModelProcessor and puts the skeleton data in its Tag,
    /// where the game reads it. The skeleton data carries no mesh, so neither does the model.
    /// </summary>
    [ContentProcessor(DisplayName = "XMas Skeleton Model")]
    public class SkeletonModelProcessor : ContentProcessor<CSkeletonData, ModelContent>
    {
        public override ModelContent Process(CSkeletonData input, ContentProcessorContext context)
        {
            ModelContent model = new ModelProcessor().Process(new NodeContent(), context);
            model.Tag = input;
            return model;
        }
    }
}
