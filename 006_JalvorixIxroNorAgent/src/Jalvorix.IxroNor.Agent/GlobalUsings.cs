// The namespaces the Agent code was written against without a using line.
global using System.Collections.ObjectModel;
global using Jalvorix.IxroNor.Agent.DataAccess;
global using Jalvorix.IxroNor.Agent.Model;
global using Jalvorix.IxroNor.Agent.Model.Events;
global using Jalvorix.IxroNor.Agent.Model.Rest;
global using Jalvorix.IxroNor.Agent.Settings;
