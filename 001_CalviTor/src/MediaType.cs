/// <summary>
/// Values are pinned to 0, 1 and 2, so reordering the members keeps their numbers.
/// </summary>
public enum MediaType { VideoOnly = 0, SlidesOnly = 1, SlidesThenVideo = 2 };
