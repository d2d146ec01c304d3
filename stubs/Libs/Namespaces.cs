// Stand-in for the namespaces of SimpleSideMenu (DanielLochner.Assets...) and Spine, which src imports
// but does not use. A namespace exists only with a type in it, hence the placeholders.
namespace DanielLochner.Assets.SimpleSideMenu { internal class Placeholder { } }

namespace Spine { internal class Placeholder { } }
