/*
 * Events that shake the camera: a destroyed tile or a secret room.
 */
namespace GamePlay
{
    public enum CameraShakeType
    {
        TileDestroyed,
        SecretRoom
    }
}
