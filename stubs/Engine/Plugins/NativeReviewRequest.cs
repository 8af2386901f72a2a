// Stand-in for the native store-review plug-in (NativeReviewRequest): logs the request.
using UnityEngine;

public static class NativeReviewRequest
{
    public static void RequestReview() { Debug.Log("NativeReviewRequest.RequestReview"); }
}
