/*
 * Base of every reply: an error block with a number and a description.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class JsonResponse
    {
        public JsonError error = new JsonError();
    }

    [Serializable]
    public class JsonError
    {
        public int err_numb;
        public string err_desc;
    }
}
