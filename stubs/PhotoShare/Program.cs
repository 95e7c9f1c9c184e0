// Stand-in for the photo-share web service behind photoshare.example and www.photoshare.example
// (fb.ashx, twitter.ashx, Flickr.ashx, Email.ashx), a sign-in and posting service that can't be had
// here. Every install counts as signed in, and posts are kept and printed on the console, not sent
// on to Facebook, Twitter, Flickr or by email. Uploads are saved in uploads/ where it runs.
// Start: dotnet run --project stubs/PhotoShare --urls http://127.0.0.1:8080
var app = WebApplication.Create(args);
var pictures = new HashSet<int>();
int lastPicture = 0, lastPost = 0;
Directory.CreateDirectory("uploads");

app.MapGet("/{site}.ashx", (string site, string a) => a == "check" ? "1" : "");

app.MapPost("/{site}.ashx", async (HttpRequest request, string site, string guid, int p, int f) =>
{
    var form = await request.ReadFormAsync();
    var upload = form.Files["source"];
    int picture = p;
    lock (pictures)
    {
        if (upload != null)
        {
            picture = ++lastPicture;
            pictures.Add(picture);
        }
        else if (!pictures.Contains(picture))
            return "";
    }
    if (upload != null)
    {
        using var file = File.Create(Path.Combine("uploads", picture + ".jpg"));
        await upload.CopyToAsync(file);
    }

    int post = Interlocked.Increment(ref lastPost);
    string user = "user" + guid.ToLowerInvariant()[..Math.Min(8, guid.Length)];
    string extra = site.Equals("Email", StringComparison.OrdinalIgnoreCase)
        ? $", ToEmail {form["ToEmail"]}, Subject {form["Subject"]}"
        : form.ContainsKey("FlickrTitle") ? $", FlickrTitle {form["FlickrTitle"]}" : "";
    Console.WriteLine($"{site}: guid {guid}, picture {picture}, filter {f}, Message {form["Message"]}{extra}");

    return site.ToLowerInvariant() switch
    {
        "fb" => $"{picture}/{post}",
        "twitter" => $"{picture}/{post}/{user}",
        "flickr" => $"{picture}/{user}/{post}",
        _ => upload != null ? picture.ToString() : "1",
    };
});

app.Run();
