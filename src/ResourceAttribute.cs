using System;

/// <summary>
/// Names a resource type plus optional name and description keys. The keys stay null until set.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field)]
internal sealed class ResourceAttribute: Attribute {
  private readonly Type resourceType;
  private string nameKey;
  private string descriptionKey;
  public ResourceAttribute(Type a) {
    resourceType = a;
  }
  public Type GetResourceType() {
    return resourceType;
  }
  public string NameKey {
    get {
      return nameKey;
    }
    set {
      nameKey = value;
    }
  }
  public string DescriptionKey {
    get {
      return descriptionKey;
    }
    set {
      descriptionKey = value;
    }
  }
}
