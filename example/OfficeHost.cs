static class OfficeHost { static void Main() { } }
