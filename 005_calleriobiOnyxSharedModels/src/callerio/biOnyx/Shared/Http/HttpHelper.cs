namespace callerio.biOnyx.Shared.Http
{
    public static class HttpHelper
    {
        /// <summary>
        /// Whether an HTTP status code tells success (200 to 299); no code is no success.
        /// </summary>
        public static bool IsSuccessStatusCode(int? statusCode)
        {
            return statusCode.HasValue && statusCode.Value >= 200 && statusCode.Value <= 299;
        }
    }
}
