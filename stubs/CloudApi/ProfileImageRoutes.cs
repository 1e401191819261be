// Stands in for the profile image storage (ProfileImageStorageBaseUrl): the images the app
// uploaded, by user id.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace CloudApi
{
    public static class ProfileImageRoutes
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapGet("profileimages/{userId:guid}", (CloudStore store, Guid userId) =>
            {
                lock (store.Gate)
                {
                    return store.ProfileImages.TryGetValue(userId, out var image)
                        ? Results.Bytes(image.Content, image.ContentType ?? "application/octet-stream")
                        : Results.NotFound();
                }
            });
        }
    }
}
