/*
 * Runs a background that shows a randomized, cross-fading slideshow, a video, or slides followed
 * by a video, and keeps title-bar toggles, a seek slider and a logo in step with playback. Start
 * calls PlayMedia, which picks the path from mediaType. Remote video waits for
 * OnRemoteVideoUrlConfirmed to set the URL and prepare, and the prepareCompleted handler set up in
 * Awake then starts muted playback and hides the slides. Slides advance from Update's countdown
 * through BeginTransition, which moves SlideHolder states between Showing, FadingOut, FadingIn and
 * Hidden.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class MediaController : MonoBehaviour
{
	public static MediaController Instance;
	/// <summary>
	/// One shared volume tween; every volume change kills it first, so two fades never fight over
	/// the audio track.
	/// </summary>
	Tweener _volumeTween;
	const float VolumeTweenDuration = 0.5f;
	public VideoPlayer mainVideoPlayer;
	public Sprite[] slideSourceImages;

	[TooltipAttribute("If this is set to -1, the first image will be randomized.")]
	public int firstImageIndex = -1;
	public bool useSlideTransitionAnimation = true;
	public float slideTransitionAnimationDuration = 1f;
	public Ease slideTransitionAnimationEase = Ease.OutCubic;

	public float slideFadeInOutDuration = 0.5f;
	public float slideInterval = 5f;
	public bool fadeInSlideOnPlay = true;
	public bool useScaling=true;

	public MediaType mediaType = MediaType.SlidesOnly;
	public bool useRemoteVideo=true;

	public Vector3 slideScalingTarget = new Vector3(1.1f, 1.1f, 1.1f);
	public List<SlideHolder> slideHolders;
	public CanvasGroup slideGroup;

	public RectTransform bottomGroupBg;

	/// <summary>
	/// Position in _randomIndexList, not an index into slideSourceImages.
	/// </summary>
	int _indexPointer;
	List<int> _randomIndexList;

	bool _isSlidesShowing;
	float _timeUntilNextSlide;

	float _bottomBgOriginalHeight;

	Sequence _slideTransitionSequence;

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}

		// Playback starts with audio track 0 at zero volume and the BGM toggle off, so sound only
		// comes in through OnBgmToggle.
		mainVideoPlayer.prepareCompleted += delegate {
			mainVideoPlayer.SetDirectAudioVolume(0, 0);
            mainVideoPlayer.Play();
            TitleBarUtility.Instance.ShowBgmToggle();
            TitleBarUtility.Instance.SetBgmToggleValueWithoutNotify(false);

            if (mediaType==MediaType.SlidesThenVideo) {
				HideSlides(true);
                TitleBarUtility.Instance.ShowVideoToggle();
				TitleBarUtility.Instance.SetVideoToggleValueWithoutNotify(true);
			}
			else if (mediaType==MediaType.VideoOnly) {
				HideSlides(true);
                TitleBarUtility.Instance.HideVideoToggle();
                TitleBarUtility.Instance.SetVideoToggleValueWithoutNotify(true);
			}
		};

		videoSeekSlider.onValueChanged.AddListener(OnVideoSeekSliderValueChanged);
		// Stored once so ShowSlides can bring the bottom background back to its starting y after
		// HideSlides moves it to zero.
		_bottomBgOriginalHeight = bottomGroupBg.sizeDelta.y;
	}

	// Start is called before the first frame update
	void Start()
	{
		PlayMedia();
	}

	void PlayMedia() {
		if (mediaType == MediaType.VideoOnly) {
			if (_volumeTween != null)
			{
				_volumeTween.Kill();
			}
			mainVideoPlayer.SetDirectAudioVolume(0, 0);

			HideSlides(true);
            TitleBarUtility.Instance.HideVideoToggle();
            TitleBarUtility.Instance.ShowBgmToggle();
            TitleBarUtility.Instance.SetBgmToggleValueWithoutNotify(false);
            // A remote video does not start here; it waits for OnRemoteVideoUrlConfirmed.
            if (!useRemoteVideo)
			{
                mainVideoPlayer.clip = localVideo;
                mainVideoPlayer.Play();
			}
		}
		else if (mediaType==MediaType.SlidesOnly) {
			PlaySlideShow();
			mainVideoPlayer.Stop();
            TitleBarUtility.Instance.HideVideoToggle();
            TitleBarUtility.Instance.HideBgmToggle();
		}
		else if (mediaType == MediaType.SlidesThenVideo) {
			PlaySlideShow();
            TitleBarUtility.Instance.HideVideoToggle();
            TitleBarUtility.Instance.HideBgmToggle();
            if (!useRemoteVideo)
			{
                mainVideoPlayer.clip = localVideo;
                // Prepare instead of Play: the slides keep running until prepareCompleted hides
                // them and starts the video.
                mainVideoPlayer.Prepare();
				
				if (_volumeTween != null)
				{
					_volumeTween.Kill();
				}
				mainVideoPlayer.SetDirectAudioVolume(0, 0);
			}
		}
	}

	public void OnRemoteVideoUrlConfirmed(string url) {
		if (mediaType == MediaType.SlidesOnly) {
			return;
		}
		if (string.IsNullOrEmpty(url)) {
			Debug.LogError("Video URL is empty.");
			return;
		}

		// Stopping first lets a new URL replace one already playing; playback restarts from the
		// prepareCompleted handler.
		if (useRemoteVideo)
		{
			//play player from URL url
			if (mainVideoPlayer.isPlaying)
			{
				mainVideoPlayer.Stop();
			}
			
			mainVideoPlayer.url = url;
			mainVideoPlayer.Prepare();
        }
	}

	/// <summary>
	/// Builds a shuffled permutation by inserting each index at a random position among those
	/// already placed; for three images, 0 goes in, 1 lands before or after it, and 2 takes any of
	/// three slots, giving for example [1,2,0].
	/// </summary>
	void RandomizeIndexList() {
		if (_randomIndexList == null) {
			_randomIndexList = new List<int>();
		}

		_randomIndexList.Clear();

		for (int i = 0; i < slideSourceImages.Length; i++) {
			_randomIndexList.Insert(UnityEngine.Random.Range(0, _randomIndexList.Count + 1), i);
		}
	}

	void FadeInVideoBgm() {
		if (_volumeTween != null) {
			_volumeTween.Kill();
		}
		_volumeTween = DOTween.To(() => mainVideoPlayer.GetDirectAudioVolume(0), (v) => mainVideoPlayer.SetDirectAudioVolume(0, v), 1, VolumeTweenDuration).SetEase(Ease.InCubic);
    }

	void FadeOutVideoBgm() {
		if (_volumeTween != null)
		{
			_volumeTween.Kill();
		}
		_volumeTween = DOTween.To(() => mainVideoPlayer.GetDirectAudioVolume(0), (v) => mainVideoPlayer.SetDirectAudioVolume(0, v), 0, VolumeTweenDuration).SetEase(Ease.OutCubic);
	}

	public void MuteVideo() {
		// The 0.05 threshold skips a fade when the volume is already near silent; the toggle is
		// set without notify so OnBgmToggle does not start a second fade.
		if (mainVideoPlayer.isPlaying && mainVideoPlayer.GetDirectAudioVolume(0)>.05f) {
			FadeOutVideoBgm();
			TitleBarUtility.Instance.SetBgmToggleValueWithoutNotify(false);
		}
	}

	public void PlaySlideShow()
	{
		RandomizeIndexList();

		if (_slideTransitionSequence != null) {
			_slideTransitionSequence.Kill();
		}
		slideGroup.alpha = 1;

		// The first slide is found by its position in the shuffled list, so the order continues
		// from there; an index not in the list falls back to a random start.
		if (firstImageIndex==-1) {
			_indexPointer = UnityEngine.Random.Range(0, slideSourceImages.Length);
		}
		else {
			_indexPointer = _randomIndexList.IndexOf(firstImageIndex);
			if (_indexPointer==-1) {
				_indexPointer = UnityEngine.Random.Range(0, slideSourceImages.Length);
				Debug.LogWarning("First image index is out of range. Randomizing first image.");
            }
		}

		// Holders are reset to hidden so BeginTransition can later find a Showing holder and a
		// Hidden one.
		for (int i=0; i<slideHolders.Count; i++) {
			slideHolders[i].State = SlideHolderState.Hidden;
			slideHolders[i].gameObject.SetActive(false);
			slideHolders[i].transform.localScale = Vector3.one;
			slideHolders[i].sprite = null;
		}

		// Moving it to last sibling draws it above the other holders.
		slideHolders[0].transform.SetAsLastSibling();
		slideHolders[0].gameObject.SetActive(true);
		slideHolders[0].sprite = slideSourceImages[_randomIndexList[_indexPointer]];
		slideHolders[0].color = new Color(1, 1, 1, 0);

		if (fadeInSlideOnPlay)
		{
			slideHolders[0].State = SlideHolderState.FadingIn;
			_slideTransitionSequence = DOTween.Sequence().Append(slideHolders[0].DOFade(1, slideFadeInOutDuration).SetEase(Ease.Linear)).OnComplete(()=> {

				slideHolders[0].State = SlideHolderState.Showing;
				_slideTransitionSequence = null;
			});
		}
		else {
			slideHolders[0].State = SlideHolderState.Showing;
			slideHolders[0].color = Color.white;
		}

		if (useScaling) {
			// The zoom lasts the transition plus the interval, so it keeps running while this
			// slide fades out under the next one.
			slideHolders[0].ScalingTween = slideHolders[0].transform.DOScale(slideScalingTarget, slideTransitionAnimationDuration+slideInterval).SetEase(Ease.Linear).OnComplete(()=> {

				slideHolders[0].transform.localScale = Vector3.one;
				slideHolders[0].ScalingTween = null;
			});
		}
		else {
			slideHolders[0].transform.localScale = Vector3.one;
		}
		
		_isSlidesShowing = true;
		_timeUntilNextSlide = slideInterval;
	}

	/// <summary>
	/// Only the tweens and the flag stop; _timeUntilNextSlide keeps its value, so ResumeSlideShow
	/// continues the countdown where it paused.
	/// </summary>
	public void PauseSlideShow() {
		if (_slideTransitionSequence!=null) {
			_slideTransitionSequence.Pause();
		}

		for (int i=0; i<slideHolders.Count; i++) {
			if (slideHolders[i].ScalingTween!=null) {
				slideHolders[i].ScalingTween.Pause();
			}
		}
		_isSlidesShowing = false;
	}

	public void ResumeSlideShow() {
		if (_slideTransitionSequence != null)
		{
			_slideTransitionSequence.Play();
		}

		for (int i = 0; i < slideHolders.Count; i++)
		{
			if (slideHolders[i].ScalingTween != null)
			{
				slideHolders[i].ScalingTween.Play();
			}
		}
		_isSlidesShowing = true;
	}

	public void ShowSlides(bool useAnimation=true) {

		if(useAnimation)
		{
			DOTween.To(() => slideGroup.alpha, (v) => slideGroup.alpha = v, 1, slideFadeInOutDuration).SetEase(slideTransitionAnimationEase);
			// The bottom background moves in half the fade time, so it settles before the slides
			// finish fading.
			bottomGroupBg.DOAnchorPos(new Vector2(bottomGroupBg.anchoredPosition.x, _bottomBgOriginalHeight), slideFadeInOutDuration / 2).SetEase(Ease.OutQuad);
		} 
		else
		{
			slideGroup.alpha = 1;
			bottomGroupBg.anchoredPosition = new Vector2(bottomGroupBg.anchoredPosition.x, _bottomBgOriginalHeight);
		}
	}

	public void HideSlides(bool useAnimation=true)
	{
		if (useAnimation)
		{
			DOTween.To(() => slideGroup.alpha, (v) => slideGroup.alpha = v, 0, slideFadeInOutDuration).SetEase(slideTransitionAnimationEase);
			bottomGroupBg.DOAnchorPos(new Vector2(bottomGroupBg.anchoredPosition.x, 0), slideFadeInOutDuration / 2).SetEase(Ease.OutQuad);
		} 
		else
		{
			slideGroup.alpha = 0;
			bottomGroupBg.anchoredPosition = new Vector2(bottomGroupBg.anchoredPosition.x, 0);
		}
	}

	/// <summary>
	/// Needs a holder in Showing state and a Hidden one; a holder only returns to Showing when a
	/// fade sequence completes.
	/// </summary>
	void BeginTransition() {

		//increment the image index, and cycle it back to 0 if it's more than the array length
		_indexPointer++;
		if (_indexPointer>=_randomIndexList.Count) {
			_indexPointer = 0;
		}

		if (useSlideTransitionAnimation) {

			SlideHolder showingSlide = slideHolders.Find(x => x.State == SlideHolderState.Showing);
			showingSlide.State = SlideHolderState.FadingOut;

			SlideHolder nextSlide = slideHolders.Find(x => x.State == SlideHolderState.Hidden);
			nextSlide.transform.SetAsLastSibling();
			nextSlide.transform.localScale = Vector3.one;
			nextSlide.sprite = slideSourceImages[_randomIndexList[_indexPointer]];
			nextSlide.color = new Color(1, 1, 1, 0);
			nextSlide.gameObject.SetActive(true);
			nextSlide.State = SlideHolderState.FadingIn;

			// Both fades run together; only on completion do the states settle, freeing the old
			// holder for the next transition.
			_slideTransitionSequence = DOTween.Sequence()
				.Append(showingSlide.DOFade(0, slideTransitionAnimationDuration).SetEase(slideTransitionAnimationEase))
				.Join(nextSlide.DOFade(1, slideTransitionAnimationDuration).SetEase(slideTransitionAnimationEase))
				.OnComplete(()=> {
					showingSlide.gameObject.SetActive(false);
					showingSlide.State = SlideHolderState.Hidden;
					nextSlide.State = SlideHolderState.Showing;
					_slideTransitionSequence = null;
				});

			if (useScaling) {
				nextSlide.ScalingTween = nextSlide.transform.DOScale(slideScalingTarget, slideTransitionAnimationDuration+slideInterval).SetEase(Ease.Linear).OnComplete(() => {
					nextSlide.transform.localScale = Vector3.one;
					nextSlide.ScalingTween = null;
				});

			}
		}
		else {
			// Without animation the visible holder just swaps its sprite, so no states change.
			slideHolders.Find(x => x.State == SlideHolderState.Showing).sprite = slideSourceImages[_randomIndexList[_indexPointer]];
		}
	}

	// Update is called once per frame
	void Update()
    {
		// The countdown is reset to slideInterval before each transition, so slides change every
		// slideInterval seconds while shown.
		if (_isSlidesShowing && _timeUntilNextSlide>0) {
			_timeUntilNextSlide -= Time.deltaTime;
			if (_timeUntilNextSlide<=0) {
				_timeUntilNextSlide = slideInterval;
				BeginTransition();
			}
		}

		if (mainVideoPlayer.isPlaying) {
			if (mainLogo!=null) {
				// The logo's alpha follows mainLogoKeyCurve sampled at the video time in seconds.
				mainLogo.color = new Color(1, 1, 1, mainLogoKeyCurve.Evaluate((float)mainVideoPlayer.time));
			}

			// Normalized position: 30 s into a 120 s video sets the slider to 0.25 without firing
			// the seek listener.
			videoSeekSlider.SetValueWithoutNotify((float)mainVideoPlayer.time/(float)mainVideoPlayer.length);
		}
		else {
			// Once playback stops, the logo is made fully opaque again.
			if (mainLogo != null && mainLogo.color.a < .95f)
			{
				mainLogo.color = Color.white;
			}
		}
    }

	public void OnVideoToggle(bool isOn) {
		if (isOn) {
			mainVideoPlayer.Play();
			// Killing the tween leaves the volume where it was; sound changes again only through
			// the BGM toggle.
			if (_volumeTween!=null) {
				_volumeTween.Kill();
			}

			HideSlides(true);
			TitleBarUtility.Instance.ShowBgmToggle();
			
		}
		else {
			mainVideoPlayer.Pause();
			if (_volumeTween != null)
			{
				_volumeTween.Kill();
			}

			ShowSlides(true);
            TitleBarUtility.Instance.HideBgmToggle();
        }
	}

	public void OnBgmToggle(bool isOn)
	{
		if (isOn)
		{
			FadeInVideoBgm();
        }
		else
		{
			FadeOutVideoBgm();
        }
	}

	public Image mainLogo;
	public AnimationCurve mainLogoKeyCurve;

	public Slider videoSeekSlider;

	/// <summary>
	/// Maps the slider's 0 to 1 value onto the video length; 0.25 of a 120 s video seeks to 30 s,
	/// and the clamp keeps the time within the clip.
	/// </summary>
	void OnVideoSeekSliderValueChanged(float value) {
		var duration = mainVideoPlayer.length;
		mainVideoPlayer.time = Mathf.Clamp(value * (float)duration, 0, (float)duration);
	}

    public VideoClip localVideo;
}
