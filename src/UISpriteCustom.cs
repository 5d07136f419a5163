/// <summary>
/// The game's sprite type on its views; it draws and sizes like any NGUI sprite.
/// </summary>
public class UISpriteCustom : UISprite
{
}
