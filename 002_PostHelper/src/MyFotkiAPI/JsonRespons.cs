/*
 * Envelope types for JSON replies that carry status, response and error members. The two typed
 * ones bind response to MyAlbum or MyPhoto; JsonResponse leaves it dynamic for the caller to
 * inspect.
 */
namespace MyFotkiAPI {
    public class JsonAlbumListResponse {
        public string status { get; set; }

        public MyAlbum response { get; set; }

        public string error { get; set; }

    }

    public class JsonImageListResponse {
        public string status { get; set; }

        public MyPhoto response { get; set; }

        public string error { get; set; }

    }
    public  class JsonResponse {
        public string status { get; set; }

        public dynamic response { get; set; }

        public string error { get; set; }

    }
}
