// Stand-in for the workflow server that publishes email_modul_2/MyService.asmx: a SOAP host
// serving the stand-in's in-memory processes. Settings: --urls (default http://127.0.0.1:8080)
// and --AutoStart true (default false).
using SoapCore;
using MyServiceStandIn;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:8080");
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new WorkflowService(builder.Configuration.GetValue<bool>("AutoStart")));

var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<WorkflowService>("/email_modul_2/MyService.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run();
