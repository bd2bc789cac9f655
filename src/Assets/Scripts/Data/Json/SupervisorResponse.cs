using System;

namespace Data.Json
{
    [Serializable]
    public class SupervisorResponse : JsonResponse
    {
        public SupervisorOrg[] orgs;
    }

    [Serializable]
    public class SupervisorOrg
    {
        public uint id;
        public string name;
    }
}
