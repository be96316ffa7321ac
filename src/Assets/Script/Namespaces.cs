// The namespaces the scripts import. The helpers (Utils, Date, Check, Caculate) live in DStore and RallaLin;
// the others hold nothing that the scripts use by name, but their `using` lines need them declared.
namespace DStore { }
namespace RallaLin { }
namespace RallaLin.Action { }
namespace RallaLin.Asset { }
namespace RallaLin.Config { }
namespace RallaLin.Data { }
namespace RallaLin.Language { }
namespace RallaLin.Manager { }
namespace RallaLin.Net { }
namespace DataSchema { }
namespace DataDefine { }
namespace ConstObjects { }
namespace StateComplete { }
namespace StoreEditMode { }
namespace GameDataEditor { }
