namespace SolsaTec.Context
{
    /// <summary>
    /// Which hint the client shows after a user's first upload: none, a text hint or an image
    /// hint. The remote feature flag carries the number, so the values matter; the enum is not in
    /// the tree and the order NONE, TEXT, IMAGE (0, 1, 2) is assumed.
    /// </summary>
    public enum UserGuidePopupType
    {
        NONE = 0,
        TEXT = 1,
        IMAGE = 2
    }
}
