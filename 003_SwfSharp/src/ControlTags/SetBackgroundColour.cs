/*
 * Control tag that reads an RGB colour (alpha forced to 255) and, whenever its frame is entered or
 * jumped to, sets the root's background colour to it.
 */
using System.Linq;

namespace SwfSharp.ControlTags
{
	class ControlSetBackgroundColour : IControlTag
	{
		RGBA colour;

		public void StepIntoFrame(ISprite sprite)
		{
			sprite.Root.BackgroundColour = colour;
		}

		public void GotoFrame(ISprite sprite, int prevFrame)
		{
			sprite.Root.BackgroundColour = colour;
		}

		internal static void ReadFromTag(TagHeader header, BitPacker data, SwfTemplate template, ISpriteDef spriteDef)
		{
			var self = new ControlSetBackgroundColour();
			self.colour.ReadRGB(data);
			template.Frames.Last().Add(self);
		}
	}

}
