namespace Data.User
{
    // Each name matches an AdminPermission of the same name in its category

    public enum UserPermission
    {
        Hangar4caster,
        Admin
    }

    public enum TabPermission
    {
        Facilities,
        Fleet,
        Aircraft,
        Obstacles,
        Utilities,
        Reports,
        Options,
        Reserved2,
        Help
    }

    public enum WritePermission
    {
        Aircraft
    }
}
