/*
 * Draws a round cut-out into a runtime texture shown by a UI Image, and animates its radius
 * together with the scale of a separate background object toward a small or a large target. Init
 * builds the texture from the Image's rect size and snaps to the small state. SetRadiusLarge and
 * SetRadiusSmall then either jump at once or only set targets, which Update approaches each frame,
 * redrawing the whole texture on every radius step.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainButtonDrawer : MonoBehaviour
{
	public Image graphic;

	public Color mainColor = Color.white;

	/// <summary>
	/// Units per second for both the radius and the group scale; with 0.5 and a 0.02 s frame, each
	/// moves by 0.01.
	/// </summary>
	public float radiusSpeed=0.5f;

	public float radiusOpenLarge = 30f;

	public float radiusOpenSmall = 25f;

	public float circularBgGroupScaleLarge = 1f;

	public float circularBgGroupScaleSmall = .9f;

	public float scaleFactor = 1f;

	int textureWidth;
	int textureHeight;

	Texture2D tex;

    /// <summary>
    /// Update redraws only while a current value differs from its target, so once they match no
    /// frame does any work.
    /// </summary>
    float _currentRadius;
	float _targetRadius;

	float _currentScale;
	float _targetScale;

	public GameObject circularBgGroup;

	public void SetRadiusLarge(bool instant =false) {
		if (instant) {
			_currentRadius=radiusOpenLarge*scaleFactor;
			_targetRadius = radiusOpenLarge * scaleFactor;

			_currentScale = circularBgGroupScaleLarge;
			_targetScale = circularBgGroupScaleLarge;

			Draw(_currentRadius);
			SetCircularBgGroupScale(circularBgGroupScaleLarge);
			return;
		}

		
		_targetRadius = radiusOpenLarge*scaleFactor;
		_targetScale = circularBgGroupScaleLarge;
	}

	public void SetRadiusSmall(bool instant = false) {
		if (instant) {
			_currentRadius = radiusOpenSmall * scaleFactor;
			_targetRadius = radiusOpenSmall * scaleFactor;

			_currentScale = circularBgGroupScaleSmall;
			_targetScale = circularBgGroupScaleSmall;

			Draw(_currentRadius);
			SetCircularBgGroupScale(circularBgGroupScaleSmall);
			return;
		}
		_targetRadius = radiusOpenSmall * scaleFactor;
		_targetScale = circularBgGroupScaleSmall;
	}

	/// <summary>
	/// Must run before any target change, because Draw writes into tex, which is only created here;
	/// the texture is the rect size times scaleFactor, so a 60x60 rect at 1 gives 60x60 pixels.
	/// </summary>
	public void Init()
	{
		textureWidth=Mathf.RoundToInt(graphic.rectTransform.rect.width*scaleFactor);
		textureHeight = Mathf.RoundToInt(graphic.rectTransform.rect.height * scaleFactor);
		tex = new Texture2D(textureWidth, textureHeight, TextureFormat.ARGB32, false);
		tex.filterMode = FilterMode.Bilinear;
		SetRadiusSmall(true);
	}

	void Update()
	{
		if (_currentRadius > _targetRadius)
		{
			// Clamping to the target stops the step from overshooting, so the opposite branch
			// below cannot fire in the same frame.
			_currentRadius = Mathf.Max(_currentRadius - Time.deltaTime * radiusSpeed, _targetRadius);
			Draw(_currentRadius);
		}

		if (_currentRadius<_targetRadius)
		{
			_currentRadius = Mathf.Min(_currentRadius + Time.deltaTime * radiusSpeed, _targetRadius);
            Draw(_currentRadius);
		}

		if (_currentScale > _targetScale) {
			_currentScale = Mathf.Max(_currentScale - Time.deltaTime * radiusSpeed, _targetScale);
			SetCircularBgGroupScale(_currentScale);
		}

		if (_currentScale<_targetScale) {
			_currentScale = Mathf.Min(_currentScale + Time.deltaTime * radiusSpeed, _targetScale);
			SetCircularBgGroupScale(_currentScale);
		}
	}

	/// <summary>
	/// Pixels inside the radius around the centre point (half the height on both axes) become
	/// clear. Outside it, pixels left of that centre are clear beyond half the height and colored
	/// within it, and pixels to its right are colored. With height 60 and radius 25, pixel (30,30)
	/// is clear, and (0,0), 42.4 away, is clear too.
	/// </summary>
	void Draw(float radius)
	{
		for (int i = 0; i < textureWidth; i++)
		{
			for (int j = 0; j < textureHeight; j++)
			{
				Vector2 center = new Vector2(0.5f * textureHeight, 0.5f * textureHeight);
				Vector2 pixelPos = new Vector2(i, j);
				float dist = Vector2.Distance(center, pixelPos);
				if (dist < radius)
				{
					tex.SetPixel(i, j, Color.clear);
				}
				else
				{
					if (i < 0.5f * textureHeight) {
						if (dist > 0.5f *textureHeight)
						{
							tex.SetPixel(i, j, Color.clear);
						}
						else
						{
							tex.SetPixel(i, j, mainColor);
						}
					}
					else
					{
						tex.SetPixel(i, j, mainColor);
					}
				}
			}
		}
		tex.Apply();
		// A new Sprite is created on every draw; the one it replaces is destroyed.
		Destroy(graphic.sprite);
		graphic.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, textureWidth, textureHeight), Vector2.zero, 100.0f);
	}

	void SetCircularBgGroupScale(float scale) {
		circularBgGroup.transform.localScale = Vector3.one*scale;
	}
}
