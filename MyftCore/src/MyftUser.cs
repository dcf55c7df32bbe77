/*
 * Holds a user's name and screen name, both set by one constructor.
 */
namespace MyftCore
{
  public class MyftUser
  {
    public string Name;
    public string ScreenName;

    public MyftUser() { }
    public MyftUser(string name, string screenName)
    {
      Name = name;
      ScreenName = screenName;
    }
  }
}
