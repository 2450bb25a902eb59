/*
 * Three single-method interfaces for objects that are drawn, updated or fast-updated, each given a
 * GameTime.
 */
using Microsoft.Xna.Framework;

namespace BrivaRix;

public interface Drawable
{
    public void Draw(GameTime gameTime);
}

public interface FastUpdateable
{
    public void FastUpdate(GameTime gameTime);
}

public interface Updateable
{
    public void Update(GameTime gameTime);
}
