// Base of the assets that other assets hold and use (feedbacks, audio nodes, custom oneshots).
public class BaseScriptableObjectDependency : BaseScriptableObject
{
}
