// Plain stand-in for the sign-in service (the 用户登录 component and its server are not part of
// this project). It is compiled into the plug-in and answers that the user is signed in.
namespace RenroVo
{
    public static class UserManager
    {
        public static bool IsAuthenticated => true;
    }
}
