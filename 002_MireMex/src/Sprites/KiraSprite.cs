/*
 * A particle that drifts by Gravity and turns one degree on every update, while its alpha and
 * scale each drop by 0.01, until it disposes itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex.Sprites {
public class KiraSprite : SpriteBase
{
	public override void Update(GameTime gameTime)
	{
		this.Position += this.Gravity;
		this.Alpha = MathHelper.Clamp(this.Alpha - 0.01f, 0.0f, 1.0f);
		this.Scale = MathHelper.Clamp(this.Scale - 0.01f, 0.0f, 1.0f);
		this.Rotation += MathHelper.ToRadians(1);
		// Clamp lands exactly on 0.0f, so from 1.0 this fires after about 100 updates; an Alpha or
		// Scale left at its default 0 ends the sprite on its first update.
		if (this.Alpha == 0.0f || this.Scale == 0.0f) {
			this.Dispose();
		}
		base.Update(gameTime);
	}
}
}
