// Stand-in for namespaces src/ names in a using directive but takes nothing from; compiled into src/ (empty namespaces do not cross assemblies).
namespace Doozy.Engine { }
namespace Doozy.Engine.UI { }
namespace AwesomeTechnologies.VolumetricFogAndMist { }
namespace AwesomeTechnologies.ExampleScripts { }
namespace UnityEngine.SceneManagement { }
