// The namespaces the program start, its services and windows were written against without a using line.
global using System.Diagnostics;
global using System.IO;
global using System.Net.Http;
global using System.Reflection;
global using System.Windows;
global using Microsoft.Extensions.Logging;
global using Microsoft.Extensions.Options;
global using Microsoft.Identity.Client;
global using Prism.Events;
global using Serilog.Context;
global using Jalvorix.IxroNor.Agent.Helpers;
global using Jalvorix.IxroNor.Agent.ViewModel;
global using Jalvorix.IxroNor.Agent.ViewModel.Controls;
global using Jalvorix.IxroNor.Common.Models;
