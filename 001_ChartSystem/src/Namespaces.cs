// Namespaces that some scripts import (using Module; using Base; using ModuleVVS;) while every
// type they use is global.
namespace Module { }
namespace Base { }
namespace ModuleVVS { }
