/*
 * Lists the HTTP verbs GET, POST and DELETE for Facebook requests.
 */
using UnityEngine;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
