/*
 * Base for objects that ColLineList tests collisions against and notifies on contact.
 */
namespace Echoes;

using Microsoft.Xna.Framework;

public abstract class CollidableObject
{
    public abstract Ixrero.Col CollisionObj {get;}
    public abstract void OnCollide(Vector2 projection);
}
