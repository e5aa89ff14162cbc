namespace WCDatabase.Common
{
    /// <summary>
    /// The kind of image a contact holds. WCHasImageType records which of these are present.
    /// </summary>
    public enum WCCContactImageType
    {
        IDPhoto = 0,
        FrontCard = 1,
        RearCard = 2,

        // Names the web site (018) uses for IDPhoto.
        CardPhoto = IDPhoto,
        IDPhotoImage = IDPhoto
    }
}
