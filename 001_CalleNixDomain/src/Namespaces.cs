// Namespaces that files import but whose members they don't use yet; declared here so the imports resolve.
namespace CalleNix.Domain.Helpers { }
namespace CalleNix.Domain.Commons.Utils { }
namespace CalleNix.Domain.Commons.StaticUtils { }
namespace CalleNix.Domain.Commons.Utilities { }
namespace CalleNix.Domain.Models.SecurePrint { }
namespace CalleNix.Domain.Abstractions { }
namespace CalleNix.Domain.Commons.StaticUtils.Mappers { }
namespace CalleNix.Domain.Commons.Utilities.GlobalSettings { }
namespace CalleNix.Domain.Models.Settings.Printer.Communication { }
namespace CalleNix.Domain.Models.Settings.Printer.Media { }
namespace CalleNix.Domain.Models.Settings.User { }
