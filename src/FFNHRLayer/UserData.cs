namespace FFNHRLayer
{
    /// <summary>
    /// The signed-in user's email (userName), key and primary key.
    /// </summary>
    public class CurrentUserSubSet
    {
        public string userName;
        public string userKey;
        public long userPrimaryKey;
    }

    public class SocialMediaHandles { }
    public class ActiveTask { }
    public class TaskResolveCause { }
    public class ShareAppToRecipient { }
}
