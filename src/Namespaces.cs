// The game's own namespaces; src/ only imports them.
namespace CRash {}
namespace CRash.ECS {}
namespace CRash.ECS.Rigidbodies {}
namespace CRash.ECS.Attacks {}
namespace CRash.Fabric {}
namespace CalnoNex.Input {}
namespace CalnoNex.Ground {}
