namespace Default.Units
{
    // The unit class of the Default page's unit, whose class constructor the page runs.
    public class Default
    {
    }
}

namespace Login.Units
{
    // The unit class of the Login page's unit, whose class constructor the page runs.
    public class Login
    {
    }
}
