// Namespaces that files import but whose members they don't use yet; declared here so the imports resolve.
namespace CalleNix.Infra.Commons.Execution { }
