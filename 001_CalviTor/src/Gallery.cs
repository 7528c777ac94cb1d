/*
 * Shows one photo at a time from photoList and rotates through them, either in order or in
 * shuffled rounds. Start runs Init, which hides every photo, and then Play, which picks the first
 * photo, activates it and hides the rest. Later switches are driven from outside.
 * NoticeFadeOutBegin picks the next photo and shows it on top while the current one fades, and
 * NoticeFadeOutComplete hides the photo that faded. Pause and Continue freeze or resume every
 * photo's Animator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Gallery : MonoBehaviour
{
    public enum PhotoChangeMode
    {
        Sequential,
        Random
    }

    public List<GameObject> photoList;
    public bool isEnabled = true;
    public bool skipFirstImageFadeInOnPlay = true;
    public bool randomizeFirstImageOnSequentialMode = true;
    /// <summary>
    /// Awake keeps the first Gallery as Instance and destroys the GameObject of any later one.
    /// </summary>
    public static Gallery Instance;

    public PhotoChangeMode photoChangeMode;
    private int currentIndex = -1;
    private int _indexPointer;
    private int _lastSelectedIndex = -1;
    /// <summary>
    /// Shuffled order of photo indices for Random mode; _indexPointer marks the current position in
    /// it.
    /// </summary>
    private List<int> _randomIndexList;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (!isEnabled)
        {
            return;
        }

        Init();
        Play();
    }

    private void Init()
    {
        if (photoList == null) photoList = new List<GameObject>();
        foreach (GameObject photo in photoList)
        {
            photo.SetActive(false);
        }

        currentIndex = 0;
    }

    public void Play()
    {
        if (photoList == null || photoList.Count == 0)
        {
            return;
        }

        if (currentIndex < 0 || currentIndex > photoList.Count - 1)
        {
            currentIndex = 0;
        }

        // && binds before ||, so a random start is taken in Random mode, or in Sequential mode
        // when randomizeFirstImageOnSequentialMode is set. Otherwise the photo at currentIndex,
        // which is 0 after Init, comes first.
        if (photoChangeMode == PhotoChangeMode.Sequential && randomizeFirstImageOnSequentialMode ||
            photoChangeMode == PhotoChangeMode.Random)
        {
            currentIndex = UnityEngine.Random.Range(0, photoList.Count);
        }

        if (!photoList[currentIndex].activeInHierarchy)
        {
            photoList[currentIndex].SetActive(true);
            if (skipFirstImageFadeInOnPlay)
            {
                // The third argument is normalized time, a fraction of the clip length, so
                // playback starts 40% of the way into PhotoEffect.
                photoList[currentIndex].GetComponent<Animator>().Play("PhotoEffect", 0, 0.4f); // 前0.4s过渡期作为缓冲
            }
        }

        for (int i = 0; i < photoList.Count; i++)
        {
            if (i == currentIndex)
            {
                continue;
            }

            photoList[i].SetActive(false);
        }
    }

    public void Pause()
    {
        foreach (GameObject photo in photoList)
        {
            photo.GetComponent<Animator>().speed = 0f;
        }
    }

    public void Continue()
    {
        foreach (GameObject photo in photoList)
        {
            photo.GetComponent<Animator>().speed = 1f;
        }
    }

    public void NoticeFadeOutBegin()
    {
        TickIndex();
        // Among UI siblings the last one is drawn last, so the incoming photo sits over the one
        // that is fading out.
        photoList[currentIndex].transform.SetAsLastSibling();
        photoList[currentIndex].SetActive(true);
    }

    public void NoticeFadeOutComplete(GameObject photo)
    {
        for (int i = 0; i < photoList.Count; i++)
        {
            if (photo != photoList[i])
            {
                continue;
            }

            photo.SetActive(false);
        }
    }

    private void TickIndex()
    {
        switch (photoChangeMode)
        {
            case PhotoChangeMode.Sequential:
                _lastSelectedIndex = currentIndex;
                // Wraps to the start: with 3 photos, index 2 goes to 0.
                if (currentIndex == photoList.Count - 1)
                {
                    currentIndex = 0;
                }
                else
                {
                    currentIndex++;
                }

                break;
            case PhotoChangeMode.Random:
                _lastSelectedIndex = currentIndex;
                if (_randomIndexList == null)
                {
                    _randomIndexList = new List<int>();
                }

                // 如果已经放完了一轮或者是第一次，重新洗牌
                if (_randomIndexList.Count == 0 || _indexPointer == photoList.Count - 1)
                {
                    // A new round starts on the first call, when the list is empty, or once the
                    // pointer has reached the last slot. Inserting each index at a random position
                    // from 0 to the current count builds a random order of all indices.
                    _randomIndexList.Clear();
                    _indexPointer = 0;
                    for (int i = 0; i < photoList.Count; i++)
                    {
                        _randomIndexList.Insert(UnityEngine.Random.Range(0, _randomIndexList.Count + 1), i);
                    }

                    // 如果乱序列表中的第一个是上次选中的，且后面还有位置，把它移到后面的随机位置，防止重复播放
                    if (_lastSelectedIndex == _randomIndexList[0] && _randomIndexList.Count > 1)
                    {
                        // Example with 3 photos where photo 2 was just shown: a shuffle of [2,0,1]
                        // becomes [0,1], and 2 is reinserted at position 1 or 2. That gives
                        // [0,2,1] or [0,1,2], so no photo plays twice in a row across rounds.
                        _randomIndexList.RemoveAt(0);
                        _randomIndexList.Insert(UnityEngine.Random.Range(1, _randomIndexList.Count + 1), _lastSelectedIndex);
                    }
                }
                else
                {
                    _indexPointer++;
                }

                currentIndex = _randomIndexList[_indexPointer];
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
