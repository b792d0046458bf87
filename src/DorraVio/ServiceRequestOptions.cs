namespace DorraVio
{
    public class ServiceRequestOptions
    {
        /// <summary>
        /// When true, a record is posted first and its files are uploaded after it, in the background.
        /// </summary>
        public bool fileUploadAsync;
    }
}
